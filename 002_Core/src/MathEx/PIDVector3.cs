using Microsoft.Xna.Framework;

namespace Core.MathEx
{
    /// <summary>PIDVector3 class</summary>
    public class PIDVector3
    {
        private bool _bValue;
        private Vector3 _now;
        private Vector3 _wanted;
        private Vector3 _error;
        private Vector3 _error_i;
        private Vector3 _value;
        private float _Kp, _Ki, _Kd;

        public PIDVector3(float kp, float ki, float kd)
        {
            _Kp = kp;
            _Ki = ki;
            _Kd = kd;

            _bValue = false;
        }
        public void SetConstants(float kp, float ki, float kd)
        {
            _Kp = kp;
            _Ki = ki;
            _Kd = kd;
        }
        public void SetNowValue(Vector3 n)
        {
            _now = n;
        }
        public void SetWantedValue(Vector3 w)
        {
            _wanted = w;
        }
        public bool GetValue(out Vector3 v)
        {
            if (_bValue)
            {
                v = _value;
                return true;
            }
            else
            {
                v = Vector3.Zero;
                return false;
            }
        }
        /// <summary>
        /// Call SetNowValue and SetWantedValue before each Update; every call counts as one step of
        /// fixed length.
        /// </summary>
        public void Update()
        {
            Vector3 derivative;

            // calc proportional error
            Vector3 last_error = _error;
            _error = (_wanted - _now);

            //calc integral
            derivative = _error - last_error;
            _error_i += _error;

            // E.g. Kp 1, Ki 0, Kd 0.5 with the error going 2 then 3 gives 3 + 0.5 * 1 = 3.5.
            _value = _Kp * _error + _Ki * _error_i + _Kd * derivative;

            _bValue = true; //parameter is started!
        }
    }
    /// <summary>PIDFloat class</summary>
    public class PIDFloat
    {
        private bool _bValue;
        private float _now;
        private float _wanted;
        private float _error;
        private float _error_i;
        private float _value;
        private float _Kp, _Ki, _Kd;

        public PIDFloat(float kp, float ki, float kd)
        {
            _Kp = kp;
            _Ki = ki;
            _Kd = kd;

            _bValue = false;
        }
        public void SetConstants(float kp, float ki, float kd)
        {
            _Kp = kp;
            _Ki = ki;
            _Kd = kd;
        }
        public void SetNowValue(float n)
        {
            _now = n;
        }
        public void SetWantedValue(float w)
        {
            _wanted = w;
        }
        public bool GetValue(out float v)
        {
            if (_bValue)
            {
                v = _value;
                return true;
            }
            else
            {
                v = 0.0f;
                return false;
            }
        }
        /// <summary>
        /// Behaves like PIDVector3.Update per component, including how _error_i is accumulated.
        /// </summary>
        public void Update()
        {
            float derivative;

            // calc proportional error
            float last_error = _error;
            _error = (_wanted - _now);

            //calc integral
            derivative = _error - last_error;
            _error_i += _error;

            _value = _Kp * _error + _Ki * _error_i + _Kd * derivative;

            _bValue = true; //parameter is started!
        }
    }
}
