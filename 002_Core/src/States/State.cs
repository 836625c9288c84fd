/*
 * A state is a numeric ID plus begin, run and end steps. StateTemplate<T> takes those steps as
 * delegates passed to Set, so a state's behaviour can be supplied without writing a subclass for
 * it.
 */
namespace Core.States
{
    public abstract class State
    {
        protected int _nID;
        public    abstract void BeginState();
        public    abstract void RunState();
        public    abstract void EndState();

        public virtual int GetID() { return _nID; }
    }

    public class StateTemplate<T> : State
    {
        private T             _Instance;

        private BeginDelegate _beginState;
        private RunDelegate   _runState;
        private EndDelegate   _endState;

        public StateTemplate()
        {
            _Instance    = default(T);
            _beginState = null;
            _runState = null;
            _endState = null;
        }

        /// <summary>
        /// The constructor leaves the delegates null, so Set must be called before BeginState,
        /// RunState or EndState; otherwise the call throws NullReferenceException.
        /// </summary>
        override public   void BeginState()
        {
            _beginState();
        }

        override public   void RunState()
        {
            _runState();
        }

        override public   void EndState()
        {
            _endState();
        }

        public void Set(T Instance, BeginDelegate BeginState, RunDelegate RunState, EndDelegate EndState, int nID)
        {
            _nID = nID;
            _Instance   = Instance;
            _beginState = BeginState;
            _runState   = RunState;
            _endState   = EndState;
        }

    }
}
