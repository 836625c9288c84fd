/*
 * Models a helicopter-like vehicle's control state and engines. Derived controllers fill the
 * protected input fields, and the getters return those inputs scaled by main rotor tilt and by the
 * lift the engines can give. Each frame, Update pushes landing, cargo, fuel and throttle state
 * into two EnginePropeller instances, reads back their throttle and lift figures, feeds each
 * propeller's damage into the other's power loss, then advances both propellers and the cargo and
 * gear state. The front propeller always counts toward lift; the back one is either a tail rotor
 * or a second lifting propeller, and that choice decides whether figures are averaged over both.
 * Lift and throttle figures are copied before the propellers advance, so getters see the previous
 * Update's values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Core.Physic.Controllers
{
    /// <summary>
    /// No code in this class writes the magnitudes in the protected input fields (_valueUp,
    /// _valueTurn and the like), so they hold whatever a subclass stores there; the class only
    /// clears the flags.
    /// </summary>
    public abstract class HelicopterMovements
    {
        public enum ControllerType
        {
            TigerHeli = 0,
            GTA4 = 1
        }
        public enum Damage
        {
            None = 0,
            OutOfControl = 1
        }

        public float PropellerFrontDamage
        {
            get { return _propellerFront.PropellerDamage; }
            set { _propellerFront.PropellerDamage = value; }
        }
        public float PropellerBackDamage
        {
            get { return _propellerBack.PropellerDamage; }
            set { _propellerBack.PropellerDamage = value; }
        }

        /// <summary>
        /// PropellerDamage is clamped to 0..1, so only a fully damaged propeller (exactly 1) is
        /// counted here. The back propeller is counted only when it lifts, matching the total from
        /// UpPropellerCount.
        /// </summary>
        private int UpPropellerDisabledCount()
        {
            int total = 0;
            total += (PropellerFrontDamage < 1) ? 0 : 1;
            if (!HaveRotor) 
                total += (PropellerBackDamage < 1) ? 0 : 1;
           
            return total;
        }

        /// <summary>
        /// A tail rotor does not lift, so only the front propeller counts; with two lifting
        /// propellers the count is 2.
        /// </summary>
        private int UpPropellerCount()
        {
            if (HaveRotor)
                return 1;
            return 2;
        }

        /// <summary>
        /// Reads and writes the back propeller's flag directly. The constructor builds the back
        /// propeller as a rotor, so this starts true.
        /// </summary>
        public bool HaveRotor
        {
            get { return _propellerBack.IsRotor; }
            set { _propellerBack.IsRotor = value; }
        }

        /// <summary>
        /// RPM bands used by EnginePropeller.Update. MidRevolutions is the floor in flight at
        /// non-negative throttle and the point where real throttle turns positive. The front cap is
        /// MidRevolutions + MidCargoRevolutions * throttle, so throttle 1 gives 1000.
        /// MinRevolutions is the floor in landing mode.
        /// </summary>
        public const float MinRevolutions = 150f;
        public const float MidRevolutions = 400f;    //--Valor medio encesion transmision
        public const float MidCargoRevolutions = 600f;//--Media de revoluciones mas carga
        public const float MaxRevolutions = 1000f;    //--Revoluciones maximas con carga a maximo
        public const float LandingRevolutions = 20f;

        protected static float GamePadGap = 0.05f;

        /// <summary>
        /// Obsoleto.
        /// </summary>
        protected ControllerType _controlType;

        /// <summary>
        /// Habilitar o no el conmando.
        /// </summary>
        protected bool _bEnable = false;

        // Control operations
        //
        protected bool _bIsUp = false;
        protected int _lastTimeUp = 0;            // not modified by update
        protected float _valueUp = 0f;
        
        protected bool _bIsDown = false;
        protected int _lastTimeDown = 0;          // not modified by update
        protected float _valueDown = 0f;
        
        protected bool _bTurnRight = false;
        protected bool _bTurnLeft = false;
        protected int _lastTimeTurn = 0;          // not modified by update
        protected float _valueTurn = 0;           // Valor del giro
        
        protected bool _bIsForward = false;
        protected bool _bIsBackward = false;
        protected int _lastTimeForward = 0;       // not modified by update
        protected float _valueForward = 0f;

        protected bool _bIsStrafeLeft = false;
        protected bool _bIsStrafeRight = false;
        protected int _lastTimeStrafe = 0;        // not modified by update
        protected float _valueStrafe = 0f;

        // Valores de aceleración
        protected float _valueThrottle = 0f;      // Valor del acelerador (+1.00f Maximo)
        /// <summary>
        /// GetThrottle reports zero while this flag is off, but Update passes _valueThrottle to the
        /// propellers whatever the flag says.
        /// </summary>
        protected bool _bThrottle = false;        // Flag acelerador
        protected int _lastTimeThrottle = 0;      // not modified by update msecs

        /// <summary>
        /// Main rotor tilt in degrees. The input getters convert it with MathHelper.ToRadians, and
        /// only while UseMainRotor is set.
        /// </summary>
        protected float _valueMainRotorAngX;
        protected float _valueMainRotorAngY;
        private bool _bUseMainRotor;

        // Modo VTOL (Vertical TakeOff Landline) de luz :)
        private bool _bLandingMode = false;
        // Comprobado si posible aterrizar.
        private bool _bCanLanding = false;
        // Si esta en modo aterrizaje pero tocueteando el helicoptero.
        private bool _bTouchLand = false;
        // Hay input engen por el joystick.
        private bool _bUpdateWithSensibleTouch = false;

        // Orientacion de la cámara, del copiloto.
        protected Vector2 _viewCopit = Vector2.Zero;

        private bool _bTryGetSome = false;
        private bool _bTryDropSome = false;
        private bool _bRunOutFuel = false;

        /// <summary>
        /// Average of the lifting propellers' RealThrottle, refreshed by Update before the
        /// propellers advance.
        /// </summary>
        private float _realThrottle = 0f;
        private float _fEffectiveSuspend;

        protected bool _bNewPosition = false;
        protected Vector3 _vNewPosition;

        // Calculo del efecto del helice con alusión a la potencia de giro en la vertical
        private float _fAdjustPower;
        // De importancia a la hora de recalcular la potencia de helice en la vertical.
        private float _fAdjustVerticalPower;
        // Potencia de giro del helice.
        private float _fSpinPower;

        private bool _bCargoMode;
        protected bool _bTryDisableCargoMode;
        protected bool _bTryEnableCargoMode;
        private bool _bGearDown;
        private bool _bAllowGearToggle;
        private bool _bSensitiveRotor;
        private float _fCoolDownGear;
        // Marcador de porta carga, la manejan aqui y en su propia clase.
        private bool _bCarryCargo;
        /// <summary>
        /// Milliseconds added by Update while below MaxTimeGearsBusy. It starts at 0, so
        /// CanChangeGears is false for the first 1500 ms.
        /// </summary>
        private float _fTimeGearsBusy;
        protected bool _bAllowEnableCargoMode;

        private float _fSpeedLimit;
        private float _fWaterDepth;
        private float _fMaxAltitude;
        /// <summary>
        /// Update moves _nextWindTime into _windTime and clears it, so a time given to
        /// SetWindParams is reported by WindTime for one Update only, while the body and queue
        /// vectors persist.
        /// </summary>
        private float _windTime;
        private float _nextWindTime;
        private Vector3 _windBody;
        private Vector3 _windQueue;
        private static readonly float MaxTimeGearsBusy = 1500f;

        /// <summary>
        /// Set by the DamageStatus setter to the value being replaced.
        /// </summary>
        private Damage _previousDamage;
        private Damage _damage;
        private EnginePropeller _propellerFront;
        private EnginePropeller _propellerBack;

        /// <summary>
        /// Both propellers start with zero RPM and damage, and the back one is built as a tail
        /// rotor. The speed limit starts at float.MaxValue.
        /// </summary>
        public HelicopterMovements(bool bHuman)
        {
            _damage = Damage.None;
            _previousDamage = _damage;
            _bHumanControl = bHuman;

            // Keys not pressed into key up/down
            _bEnable = false;
            _bIsUp = false;
            _bIsDown = false;
            _bTurnRight = false;
            _bTurnLeft = false;
            _bIsForward = false;
            _bIsBackward = false;
            _bIsStrafeLeft = false;
            _bIsStrafeRight = false;

            _bLandingMode = false;
            _bCanLanding = false;
            
            _bCargoMode = false;
            _bCarryCargo = false;
            _realThrottle = 0f;
            //Duraciones de control de cada movimiento
            _lastTimeUp = 0;
            _lastTimeDown = 0;
            _lastTimeTurn = 0;
            _lastTimeForward = 0;

            _fSpeedLimit = float.MaxValue;

            _viewCopit = Vector2.Zero;

            _propellerFront = new EnginePropeller(false);
            _propellerBack = new EnginePropeller(true);
        }
        /// <summary>
        /// Habilitar/Desabilitar movimientos.
        /// </summary>
        public bool Enable
        {
            get { return _bEnable; }
            // ClearMovements runs only on a real change, before the new value is stored, so
            // toggling either way drops held directions and throttle.
            set
            {
                if (_bEnable != value)
                    ClearMovements();
                _bEnable = value;
            }
        }

        private bool _bHaveGears = true;
        private bool _bAutoLanding = true;
        protected bool _bEnableButtonA = true;


        public bool EnableButtonA
        {
            get { return _bEnableButtonA; }
            set { _bEnableButtonA = value; }
        }

        /// <summary>
        /// Modo de control. Obsoleto.
        /// </summary>
        public ControllerType ControllerActive
        {
            get { return _controlType; }
            set { _controlType = value; }
        }

        /// <summary>
        /// Etiqueta de modo OVTOL en aterrizaje.
        /// </summary>
        public bool IsLandingMode
        {
            get { return _bLandingMode; }
            set { _bLandingMode = value; }
        }

        /// <summary>
        /// Compruba si posible aterrizar. Valor generado por los Thums for la comprobación
        /// de terreno no superado, es decir no hay suficiente terreno plano.
        /// </summary>
        public bool CanLanding
        {
            get { return _bCanLanding; }
            set { _bCanLanding = value; }
        }

        /// <summary>
        /// Valor de etiqueta en donde se esta en modo aterrizaje pero
        /// tocueteandose con el terreno. Valor generadoe desde las monedas y los
        /// objetos.
        /// </summary>
        public bool TouchLand
        {
            get { return _bTouchLand; }
            set { _bTouchLand = value; }
        }

        /// <summary>
        /// Marca de cambio del joystic en 0 a 1 o al revés desde aterrizando.
        /// </summary>
        public bool UpdateWithSensibleTouch
        {
            get { return _bUpdateWithSensibleTouch; }
            set { _bUpdateWithSensibleTouch = value; }
        }

        private bool _bHumanControl;
        public bool HumanControl
        {
            get { return _bHumanControl; }
            set { _bHumanControl = value; }
        }

        public float AdjustPower
        {
            get { return _fAdjustPower; }
            set { _fAdjustPower = value; }
        }

        public float AdjustVerticalPower
        {
            get { return _fAdjustVerticalPower; }
            set { _fAdjustVerticalPower = value; }
        }

        public float SpinPower
        {
            get { return _fSpinPower; }
            set { _fSpinPower = value; }
        }

        public bool IsUp()
        {
            return _bIsUp;
        }

        /// <summary>
        /// With UseMainRotor, lift is scaled by the cosine of the X tilt; for example _valueUp 1 at
        /// 60 degrees gives 0.5, then times EffectiveSuspend 0.8 gives 0.4. The time output is the
        /// stored _lastTimeUp, which Update never changes.
        /// </summary>
        public float IsUp(out int time)
        {
            time = _lastTimeUp;
            // El valor del angulo sobreescribe el maximo, angulo abajo al maksimo.
            // que no ser de plano a hacia arriba.
            float up;
            if (_bUseMainRotor)
                up = _valueUp * ((float)Math.Cos(MathHelper.ToRadians(_valueMainRotorAngX)));
            else
                up = _valueUp;
            return up * EffectiveSuspend;
        }

        public bool IsDown()
        {
            return _bIsDown;
        }

        /// <summary>
        /// Same shape as IsUp, but the cosine is taken of the Y tilt, not the X tilt.
        /// </summary>
        public float IsDown(out int time)
        {
            time = _lastTimeDown;
            float down;

            if (_bUseMainRotor)
                down = _valueDown * ((float)Math.Cos(MathHelper.ToRadians(_valueMainRotorAngY)));
            else
                down = _valueDown;

            return down * EffectiveSuspend;
        }

        public bool IsTurnRight()
        {
            return _bTurnRight;
        }

        public bool IsTurnLeft()
        {
            return _bTurnLeft;
        }

        /// <summary>
        /// The stored turn value is returned only while a turn flag is set, so a leftover
        /// _valueTurn has no effect once both flags are cleared.
        /// </summary>
        public float GetTurn()
        {
            // 136.17.1 Realtime.
            // Eliminado el movimiento cuando se desactiva para que no gire
            // infinitamente :)
            // Agregado para evitar el giro infinito.
            if (_bTurnLeft || _bTurnRight)
                return _valueTurn * EffectiveSuspend;
            return 0f;
        }

        public bool IsForward()
        {
            return _bIsForward;
        }

        public bool IsBackward()
        {
            return _bIsBackward;
        }

        /// <summary>
        /// With UseMainRotor, forward drive is the sine of the Y tilt; 30 degrees halves
        /// _valueForward, and 0 degrees gives no forward drive at all.
        /// </summary>
        public float GetForward(out int time)
        {
            time = _lastTimeForward;
            float forward;
            if (_bUseMainRotor)
                forward = _valueForward * ((float)Math.Sin(MathHelper.ToRadians(_valueMainRotorAngY)));
            else
                forward = _valueForward;
            return forward * EffectiveSuspend;
        }

        public bool IsStrafeLeft()
        {
            return _bIsStrafeLeft;
        }

        public bool IsStrafeRight()
        {
            return _bIsStrafeRight;
        }

        /// <summary>
        /// With UseMainRotor, strafe uses the sine of the X tilt, so a level rotor gives zero
        /// strafe.
        /// </summary>
        public float GetStrafe(out int time)
        {
            time = _lastTimeStrafe;
            float strafe;
            if (_bUseMainRotor)
                strafe = _valueStrafe * ((float)Math.Sin(MathHelper.ToRadians(_valueMainRotorAngX)));
            else
                strafe = _valueStrafe;

            return strafe * EffectiveSuspend;
        }

        /// <summary>
        /// Devuelve el valor del acelerador.
        /// </summary>
        public float GetThrottle()
        {
            // The raw stick value, from -1 to +1 by the field comment, and only while _bThrottle
            // is set. GetRevolutionsThorttle gives the engine's actual response instead.
            if (_bThrottle)
                return _valueThrottle;
            else
                return 0f;
        }

        /// <summary>
        /// Derived from RPM by the propellers, from -1 at standstill to about 1 at full RPM, and
        /// averaged when the back propeller lifts.
        /// </summary>
        public float GetRevolutionsThorttle()
        {
            return _realThrottle;
        }

        public void GetMainRotorAngles(out Vector2 r)
        {
            r = new Vector2(_valueMainRotorAngX, _valueMainRotorAngY);
        }

        public bool UseMainRotor
        {
            get { return _bUseMainRotor; }
            set { _bUseMainRotor = value; }
        }

        public void GetView(out Vector2 view)
        {
            view = _viewCopit;
        }

        /// <summary>
        /// dx is subtracted, so a positive dx turns the view toward negative X. The result is
        /// clamped just inside ±π; for example X 3.1 with dx -0.1 reaches 3.2 and is set to π -
        /// 0.01.
        /// </summary>
        public void AddViewRotX(float dx)
        {
            _viewCopit.X -= dx;
            float max = (float)Math.PI;
            if (_viewCopit.X >= max)
                _viewCopit.X = max - 0.01f;
            if (_viewCopit.X <= -max)
                _viewCopit.X = -(max - 0.01f);
        }

        /// <summary>
        /// Pitch is clamped between -π/4 + 0.01 and 1.2707963 - 0.01 rad, and positive dy raises
        /// it.
        /// </summary>
        public void AddViewRotY(float dy)
        {
            _viewCopit.Y += dy;
            float max = 1.2707963f;
            float min = -(float)Math.PI * 0.25f;
            if (_viewCopit.Y >= max)
                _viewCopit.Y = max - 0.01f;
            if (_viewCopit.Y <= min)
                _viewCopit.Y = min + 0.01f;
        }

        /// <summary>
        /// Shares _bLandingMode with IsLandingMode, so both names read and write the same flag.
        /// </summary>
        public bool LandingMode
        {
            get { return _bLandingMode; }
            set { _bLandingMode = value; }
        }

        public bool HasNewPosition
        {
            get { return _bNewPosition; }
            set { _bNewPosition = value; }
        }

        public float RevolutionsFront
        {
            get { return _propellerFront.RPM; }
            set { _propellerFront.RPM = value; }
        }

        public float RevolutionsBack
        {
            get { return _propellerBack.RPM; }
            set { _propellerBack.RPM = value; }
        }

        /// <summary>
        /// Front RPM alone with a tail rotor; otherwise the mean of both, e.g. 800 and 600 give
        /// 700.
        /// </summary>
        public float MainRevolutions
        {
            get
            {
                float revoltionsF = _propellerFront.RPM;
                if (!_propellerBack.IsRotor)
                {
                    revoltionsF += _propellerBack.RPM;
                    revoltionsF *= 0.5f;
                }

                return revoltionsF;
            }
        }

        /// <summary>
        /// Storing a position also raises HasNewPosition; nothing in this class clears it.
        /// </summary>
        public Vector3 NewPosition
        {
            get { return _vNewPosition; }
            set
            {
                _bNewPosition = true;
                _vNewPosition = value;
            }
        }

        public bool TryGetSome
        {
            get { return _bTryGetSome; }
            set { _bTryGetSome = value; }
        }

        public bool TryDropSome
        {
            get { return _bTryDropSome; }
            set { _bTryDropSome = value; }
        }

        public bool RunOutFuel
        {
            get { return _bRunOutFuel; }
            set { _bRunOutFuel = value; }
        }

        /// <summary>
        /// True only while out of fuel and after both propellers' fuel power-down passes 0.45. At
        /// the 0.00055 step per 1/60 s frame set by Update, that takes about 818 frames (13.6 s)
        /// from zero.
        /// </summary>
        public bool PowerDownByFuel
        {
            get
            {
                if (RunOutFuel &&
                    _propellerFront.PowerDownByFuel > 0.45f &&
                    _propellerBack.PowerDownByFuel > 0.45f)
                {
                    return true;
                }
                return false;
            }
        }

        public Damage PrevDamageStatus
        {
            get
            {
                return _previousDamage;
            }
        }

        /// <summary>
        /// The old value is kept even when the same status is set again, so two equal sets make
        /// PrevDamageStatus equal DamageStatus.
        /// </summary>
        public Damage DamageStatus
        {
            get { return _damage; }
            set
            {
                _previousDamage = _damage;
                _damage = value;
            }
        }

        /// <summary>
        /// Lift factor from 0 to 1 taken from the propellers in the last Update. It multiplies
        /// every directional getter.
        /// </summary>
        public float EffectiveSuspend
        {
            get { return _fEffectiveSuspend; }
        }

        public float MaxAltitude
        {
            get { return _fMaxAltitude; }
            set { _fMaxAltitude = value; }
        }

        /// <summary>
        /// Actualiza las condiciones de vuelo y prepara los valores
        /// para ser consumidos por los otros clases.
        /// </summary>
        public virtual void Update(GameTime time)
        {
            // Out of control, every direction flag and the throttle are wiped each frame, so the
            // propellers get zero throttle and spin down.
            if (_damage == Damage.OutOfControl)
            {
                ClearMovements();
            }

            // Publishes the wind time queued by SetWindParams for this frame and resets the queue.
            _windTime = _nextWindTime;
            _nextWindTime = 0f;

            _propellerFront.IsLandingMode = IsLandingMode;
            _propellerBack.IsLandingMode = IsLandingMode;

            _propellerFront.CargoMode = CargoMode;
            _propellerBack.CargoMode = CargoMode;

            // Out of fuel, each propeller's power-down climbs by 0.00055 per 1/60 s; with fuel it
            // falls by 0.04, so full loss recovers in 25 frames. The propeller setter ignores a
            // step that points past a bound already reached.
            _propellerFront.RunOutFuel = RunOutFuel ? 0.00055f : -0.04f;
            _propellerBack.RunOutFuel = RunOutFuel ? 0.00055f : -0.04f;

            _propellerFront.ValueThrottle = _valueThrottle;
            _propellerBack.ValueThrottle = _valueThrottle;

            // Landing mode ends once average RPM reaches 400, so it only holds while the engines
            // are slow.
            if (MainRevolutions >= MidRevolutions && IsLandingMode)
            {
                IsLandingMode = false;
            }

            // In landing mode only vertical input and throttle survive; horizontal and turn flags
            // are dropped every frame.
            if (IsLandingMode)
            {
                _bIsStrafeRight = false;
                _bIsStrafeLeft = false;
                _bTurnLeft = false;
                _bTurnRight = false;
                _bIsBackward = false;
                _bIsForward = false;
            }

            // Copied before the propellers advance, so this and _fEffectiveSuspend reflect the
            // previous frame's engine state.
            _realThrottle = _propellerFront.RealThrottle;
            if (!_propellerBack.IsRotor)
            {
                _realThrottle += _propellerBack.RealThrottle;
                _realThrottle *= 0.5f;
            }

            _fEffectiveSuspend = _propellerFront.EffectiveSuspend;
            if (!_propellerBack.IsRotor)
            {
                _fEffectiveSuspend += _propellerBack.EffectiveSuspend;
                _fEffectiveSuspend *= 0.5f;
            }

            // Compensation power if danaged rotor / fan propeller
            //
            if (_propellerBack.PropellerDamage > 0)
            _propellerFront.LostPowerByRotor += 0.002f;
            else
            _propellerFront.LostPowerByRotor -= 0.01f;

            // Mirror of the block above for the back propeller. In both, LostPowerByRotor returns
            // the current step, so += and -= change the per-frame step by 0.002 or 0.01 each frame
            // rather than the loss itself. The setter keeps the old step when the new one points
            // past a bound the loss has already reached.
            if (_propellerFront.PropellerDamage > 0)
            _propellerBack.LostPowerByRotor += 0.002f;
            else
            _propellerBack.LostPowerByRotor -= 0.01f;

            _propellerFront.Update(time);

            // For a helicopter, both PropellerDamage are the same if HaveRotor = true.
            if (_propellerBack.IsRotor)
                _propellerBack.PropellerDamage = Math.Max(_propellerFront.PropellerDamage, _propellerBack.PropellerDamage);

            // The back propeller advances after the damage sync, so with a tail rotor its failure
            // already includes the front's damage. With two lifting propellers each keeps its own
            // damage.
            _propellerBack.Update(time);

            // Cargo requests are settled after the engines, so a mode change affects the
            // propellers from the next Update.
            UpdateCargoChange();

            // The gear timer stops growing once it reaches 1500 ms, which keeps CanChangeGears
            // true from then on.
            if (_fTimeGearsBusy < MaxTimeGearsBusy)
                _fTimeGearsBusy += (float)time.ElapsedGameTime.TotalMilliseconds;
        }

        /// <summary>
        /// An enable request stays pending until cargo mode is allowed. Once honoured, cargo mode
        /// turns on only outside landing mode, and the request is cleared either way. A disable
        /// request keeps cargo mode on while CarryCargo is set, but clears CarryCargo, so a second
        /// request turns the mode off.
        /// </summary>
        void UpdateCargoChange()
        {
            if (TryEnableCargoMode && !CargoMode && AllowEnableCargoMode)
            {
                CargoMode = !IsLandingMode;
                TryEnableCargoMode = false;
            }
            if (TryDisableCargoMode && CargoMode)
            {
                CargoMode = CarryCargo;
                CarryCargo = false;
                TryDisableCargoMode = false;
            }
        }

        public bool CargoMode
        {
            get { return _bCargoMode; }
            set { _bCargoMode = value; }
        }

        public bool TryDisableCargoMode
        {
            get { return _bTryDisableCargoMode; }
            set { _bTryDisableCargoMode = value; }
        }

        public bool TryEnableCargoMode
        {
            get { return _bTryEnableCargoMode; }
            set { _bTryEnableCargoMode = value; }
        }

        public bool AllowEnableCargoMode
        {
            get { return _bAllowEnableCargoMode; }
            set { _bAllowEnableCargoMode = value; }
        }

        /// <summary>
        /// Durante el cambio de mis cargos mientras los estoy transportando esta
        /// marca se mantiene en ON hasta que descargue los cargos.
        /// Usar de referencia para saber este estado.
        /// </summary>
        public bool CarryCargo
        {
            get { return _bCarryCargo; }
            set { _bCarryCargo = value; }
        }

        public bool GearDown
        {
            get { return _bGearDown; }
            set { _bGearDown = value; }
        }

        /// <summary>
        /// True once 1500 ms of Update time have passed since construction.
        /// </summary>
        public bool CanChangeGears()
        {
            return _fTimeGearsBusy >= MaxTimeGearsBusy;
        }

        public bool HaveGears
        {
            get { return _bHaveGears; }
            set { _bHaveGears = value; }
        }

        public bool AllowGearToggle
        {
            get { return _bAllowGearToggle; }
            set { _bAllowGearToggle = value; }
        }

        public bool AutoLanding
        {
            get { return _bAutoLanding; }
            set { _bAutoLanding = value; }
        }

        public bool SensitiveRotor
        {
            get { return _bSensitiveRotor; }
            set { _bSensitiveRotor = value; }
        }

        public float CoolDownGear
        {
            get { return _fCoolDownGear; }
            set { _fCoolDownGear = value; }
        }

        public float WaterDepth
        {
            get { return _fWaterDepth; }
            set { _fWaterDepth = value; }
        }

        public float LimitSpeed
        {
            get { return _fSpeedLimit; }
            set { _fSpeedLimit = value; }
        }

        /// <summary>
        /// The time is only queued and becomes visible through WindTime at the next Update. The
        /// vectors are copied at once.
        /// </summary>
        public void SetWindParams(float fTime, ref Vector3 windBody, ref Vector3 winQueue)
        {
            _nextWindTime = fTime;
            _windBody = windBody;
            _windQueue = winQueue;
        }

        public float WindTime
        {
            get { return _windTime; }
        }

        public Vector3 WindBody
        {
            get { return _windBody; }
        }

        public Vector3 WindQueue
        {
            get { return _windQueue; }
        }

        /// <summary>
        /// Resets direction flags and the throttle value but not the other stored magnitudes, the
        /// _bThrottle flag or the _lastTime fields. Getters that check flags then return zero,
        /// while IsUp, IsDown, GetForward and GetStrafe still return their stored values.
        /// </summary>
        private void ClearMovements()
        {
            _bIsUp = false;
            _bIsDown = false;
            _bIsStrafeRight = false;
            _bIsStrafeLeft = false;
            _bIsForward = false;
            _bIsBackward = false;
            _bTurnRight = false;
            _bTurnLeft = false;
            _valueThrottle = 0f;
        }

        /// <summary>
        /// One engine. Each Update it turns throttle, failures and landing state into RPM, a
        /// real-throttle figure and a lift factor. All failure sources combine into one 0..1 value
        /// that lowers acceleration, RPM limits and lift.
        /// </summary>
        private class EnginePropeller
        {
            public EnginePropeller(bool bIsRotor)
            {
                _bIsRotor = bIsRotor;
                _realThrottle = 0f;
                _fPowerDownByFuel = 0f;
                _fPowerDownByFuelStep = 0f;
            }

            public float RPM
            {
                get { return _revolutions; }
                set { _revolutions = value; }
            }

            public float PropellerDamage
            {
                get { return _fPropellerDamage; }
                set { _fPropellerDamage = MathHelper.Clamp(value, 0f, 1f); }
            }

            public bool IsRotor
            {
                get { return _bIsRotor; }
                set { _bIsRotor = value; }
            }

            public float ValueThrottle
            {
                get { return _valueThrottle; }
                set { _valueThrottle = value; }
            }

            public float RealThrottle
            {
                get { return _realThrottle; }
            }

            public float EffectiveSuspend
            {
                get { return _fEffectiveSuspend; }
                set { _fEffectiveSuspend = value; }
            }

            /// <summary>
            /// Setting a positive step is accepted only while power-down is below 1, and a negative
            /// one only while it is above 0. Once a bound is reached and the step zeroed, repeated
            /// sets in that direction do nothing.
            /// </summary>
            public float RunOutFuel
            {
                get { return _fPowerDownByFuelStep; }
                set
                {
                    if ((_fPowerDownByFuel > 0 && value < 0) || (_fPowerDownByFuel < 1 && value > 0))
                        _fPowerDownByFuelStep = value;
                }
            }

            public float PowerDownByFuel
            {
                get { return _fPowerDownByFuel; }
            }

            /// <summary>
            /// Same acceptance rule as RunOutFuel, applied to the rotor power-loss step; zero is
            /// never accepted.
            /// </summary>
            public float LostPowerByRotor
            {
                get { return _fPowerDownByRotorStep; }
                set
                {
                    if ((_fPowerDownByRotor > 0 && value < 0) || (_fPowerDownByRotor < 1 && value > 0))
                        _fPowerDownByRotorStep = value;
                }
            }

            public bool CargoMode
            {
                get { return _bCargoMode; }
                set { _bCargoMode = value; }
            }

            public bool IsLandingMode
            {
                get { return _bIsLandingMode; }
                set { _bIsLandingMode = value; }
            }

            public void Update(GameTime time)
            {
                float timeInterval, timeRev, invG, revolutionAcc, revolutionDecc, revRange, revMax, revMaxFront, revMaxBack, revMinFront;
                // The frame's length in frames of 1/60 s: 1 at 60 fps, 0 for an empty frame.
                timeInterval = 1000f / 60f;
                timeRev = (float)time.ElapsedGameTime.TotalMilliseconds / timeInterval;

                // Failures are updated first so invG below uses this frame's combined failure.
                UpdateFailures(timeRev);
                
                // invG is the share of power left; a failure of 0.3 gives 0.7 and scales
                // acceleration, the RPM caps and floors, and lift.
                invG = (1f - _fGlobalFailure);
                // Three regimes. For positive throttle, with throttle 1, no failure and timeRev 1,
                // acceleration is 25 and deceleration 0. For negative throttle, -0.5 gives
                // deceleration 30 * 1.5 = 45. At zero throttle, deceleration is timeRev * (60 + 40
                // * invG), which is 100 with no failure.
                if (_valueThrottle > 0.0f)
                {
                    revolutionAcc = 25f * _valueThrottle * invG * timeRev;
                    revolutionDecc = 60f * (_fGlobalFailure);
                }
                else if (_valueThrottle < 0.0)
                {
                    revolutionAcc = 0f;
                    revolutionDecc = 60f * (_fGlobalFailure) + 30f * (timeRev * (-_valueThrottle + 1f));
                }
                else
                {
                    revolutionAcc = 0f;
                    revolutionDecc = timeRev * (60.0f + 40f * invG);
                }

                revMax = MaxRevolutions * invG;

                // Positive throttle caps the front at 400 + 600 * throttle, e.g. 700 at 0.5.
                // Otherwise the cap is the failure-scaled maximum.
                if (_valueThrottle > 0)
                    revMaxFront = MidRevolutions + MidCargoRevolutions * _valueThrottle;
                else
                    revMaxFront = MaxRevolutions * invG;

                revMaxBack = MidRevolutions * invG;

                // The floor is 150 in landing mode, 400 at non-negative throttle, and between them
                // for negative throttle: -0.5 gives 150 + (400 - 150) * 0.5 = 275. Every floor is
                // then scaled by invG.
                if (IsLandingMode)
                {
                    revMinFront = MinRevolutions;
                }
                else if (_valueThrottle >= 0)
                {
                    revMinFront = MidRevolutions;
                }
                else
                {
                    revMinFront = MinRevolutions + (revMaxBack - MinRevolutions) * (1f + _valueThrottle);
                }

                revMinFront *= invG;

                RevolutionAdd(revolutionAcc, revolutionDecc, revMinFront, revMaxFront);

                // Above 400 RPM the figure runs from 0 at revMaxBack to 1 at revMax; with no
                // failure, 700 RPM gives 300 / 600 = 0.5. Below 400 it runs from -1 to 0; e.g. 200
                // gives -0.5. With invG 0 the range is empty and the result is -1.
                if (_revolutions >= MidRevolutions)
                {
                    revRange = revMax - revMaxBack;
                    if (revRange > 0)
                        _realThrottle = (_revolutions - revMaxBack) / revRange;
                    else
                        _realThrottle = -1;
                }
                else
                {
                    _realThrottle = -1f + _revolutions / MidRevolutions;
                }

                // Comprobando si motor esta realmente disponible para la
                // propulsión.
                //
                if (_revolutions >= revMaxBack)
                {
                    // revMaxBack is 400 scaled by invG, so with no failure full lift needs 400
                    // RPM. Below that only landing mode drops lift to zero, and the final multiply
                    // scales either case, e.g. invG 0.7 gives 0.7.
                    _fEffectiveSuspend = 1.0f;
                }
                else
                {
                    // Perdiendo altura si el motor no hace mínimo la mínima revolución.
                    _fEffectiveSuspend = _bIsLandingMode ? 0f : 1f;
                }

                _fEffectiveSuspend *= invG;
            }

            /// <summary>
            /// Actualizar fallos...
            /// </summary>
            private void UpdateFailures(float percent)
            {
                // Each loss moves by its step times the frame length in 1/60 s units, is clamped
                // to 0..1, and has its step zeroed at a bound so it stops there until a new step
                // is accepted.
                if (_fPowerDownByFuelStep != 0f)
                {
                    _fPowerDownByFuel += _fPowerDownByFuelStep * percent;
                    if (_fPowerDownByFuel < 0f)
                    {
                        _fPowerDownByFuel = 0f;
                        _fPowerDownByFuelStep = 0f;
                    }
                    else
                    {
                        if (_fPowerDownByFuel > 1f)
                        {
                            _fPowerDownByFuel = 1f;
                            _fPowerDownByFuelStep = 0f;
                        }
                    }
                }

                if (_fPowerDownByRotorStep != 0f)
                {
                    _fPowerDownByRotor += _fPowerDownByRotorStep * percent;
                    if (_fPowerDownByRotor < 0f)
                    {
                        _fPowerDownByRotor = 0f;
                        _fPowerDownByRotorStep = 0f;
                    }
                    else
                    {
                        if (_fPowerDownByRotor > 1f)
                        {
                            _fPowerDownByRotor = 1f;
                            _fPowerDownByRotorStep = 0f;
                        }
                    }
                }

                // The worst source wins, not their sum; rotor loss is weighted 0.8, so it alone
                // can remove at most 80% of the power.
                _fGlobalFailure = _fPowerDownByFuel;
                _fGlobalFailure = Math.Max(_fGlobalFailure, _fPropellerDamage);
                _fGlobalFailure = Math.Max(_fGlobalFailure, _fPowerDownByRotor * .8f);
            }

            /// <summary>
            /// Damage is kept within 0..1 by the PropellerDamage setter; RPM starts at zero.
            /// </summary>
            private float _fPropellerDamage = 0f;
            private bool _bIsRotor = false;
            private float _revolutions = 0.0f;
            private float _valueThrottle = 0f;
            private float _realThrottle = 0f;
            private float _fEffectiveSuspend = 0f;

            private float _fPowerDownByFuelStep = 0f;
            private float _fPowerDownByFuel = 0f;
            private float _fPowerDownByRotorStep = 0f;
            private float _fPowerDownByRotor = 0f;
            private float _fGlobalFailure = 0f;

            private bool _bCargoMode = false;
            private bool _bIsLandingMode = false;

            /// <summary>
            /// Acceleration is added only while below the cap. An RPM over the cap loses a flat 10
            /// per call, whatever the frame length. Deceleration applies only when it exceeds
            /// acceleration, and only then is RPM clamped to the floor. For example, at zero
            /// throttle RPM 450 minus 100 is raised to the floor of 400.
            /// </summary>
            private void RevolutionAdd(float acc, float decc, float minRPM, float maxRPM)
            {
                if (_revolutions < maxRPM)
                    _revolutions += acc;
                if (_revolutions > maxRPM)
                    _revolutions -= 10;
                // Recalcular las revoluciones con la aceleración en caida libre.
                if (acc < decc)
                {
                    _revolutions -= decc;
                    if (_revolutions < minRPM)
                        _revolutions = minRPM;
                }
            }
        }
    }
}
