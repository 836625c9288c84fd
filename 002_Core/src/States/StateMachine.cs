/*
 * Runs one current state at a time and switches to a requested state only at the start of the next
 * Run. Init installs a built-in initial state wired to three overridable hooks and must come
 * before the first Run, which calls RunState on the current state without a null check. SetState
 * only records the request; Run then ends the old state, begins the new one and runs it in the
 * same call.
 */
namespace Core.States
{
    using Core;

    public class StateMachine
    {
        private State _currentState;
        private State _nextState;
        private StateTemplate<StateMachine> _StateInitial;

        public StateMachine()
        {
            this.Clear();
        }

        public virtual bool Init()
        {
            // The initial state is dropped once it becomes the current state.
            this._StateInitial = new StateTemplate<StateMachine>();
            // The initial state gets ID -1, the same value the getters return when no state is
            // set.
            this._StateInitial.Set(this, new BeginDelegate(this.BeginStateInitial), new RunDelegate(this.StateInitial), new EndDelegate(this.EndStateInitial), -1);
            this._currentState = this._StateInitial;
            this._StateInitial = null;
            this._nextState = null;
            return true;
        }

        protected virtual void Clear()
        {
            this._nextState = null;
            this._currentState = null;
        }

        public virtual void BeginStateInitial()
        {
        }

        public virtual void StateInitial()
        {
        }

        public virtual void EndStateInitial()
        {
        }

        public virtual int GetNextState()
        {
            int iD = -1;
            if (this._nextState != null)
            {
                iD = this._nextState.GetID();
            }
            return iD;
        }

        public virtual int GetState()
        {
            int iD = -1;
            if (this._currentState != null)
            {
                iD = this._currentState.GetID();
            }
            return iD;
        }

        public virtual bool IsState(State state)
        {
            // Compares by reference, so a different State object with the same ID does not match.
            return (this._currentState == state);
        }

        public virtual void Run()
        {
            // Only the last SetState before a Run takes effect, since each call overwrites the
            // pending state.
            if (this._nextState != null)
            {
                if (this._currentState != null)
                {
                    this._currentState.EndState();
                }
                this._currentState = this._nextState;
                this._nextState = null;
                this._currentState.BeginState();
            }
            this._currentState.RunState();
        }

        public virtual void SetState(State nextState)
        {
            this._nextState = nextState;
        }
    }
}
