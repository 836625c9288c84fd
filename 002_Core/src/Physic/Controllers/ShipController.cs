using JigLibX.Physics;
using JigLibX.Math;
using JigLibX.Collision;
using JigLibX.Geometry;

using Microsoft.Xna.Framework;

using Core.Physic.PhysicObjects;

namespace Core.Physic.Controllers
{
    /// <summary>
    /// Controller a la fisica del juego que se encarga de gestionar todo el flujo de movimientos
    /// </summary>
    public class ShipController : Controller
    {
        private ShipMovements _movements;
        private Vector3 position = Vector3.Zero;

        private ShipObject _physShip;

        /// <summary>
        /// Constructor
        /// </summary>
        public ShipController(ShipObject ship, ShipMovements movements)
        {
            // Basic info
            _movements = movements;
            _physShip = ship;

            // Configuración del body
            _physShip.Body.ApplyGravity = false;
            _physShip.Body.Immovable = false;
            // A very large mass, so collision impulses from other bodies barely move the ship and
            // the controller forces decide its motion.
            _physShip.Body.Mass = 5e6f;
        }

        public override void Reset()
        {
        }
        /// <summary>
        /// Metodo que se encarga de calcular las acciones de control del objeto En nuestro caso
        /// del PLAYER, esto sigue la siguiente normativa:
        /// 
        /// La acción de control SIEMPRE se estabelece con la posición en LocalSpace,
        /// eź.. el 0 es relativo al último punto de colisión guardado
        /// </summary>
        /// <param name="dt"></param>
        public override void UpdateController(float dt)
        {
            if (_physShip != null)
            {
                // Both route points are lifted 25 units in Y, and the ship is steered toward these
                // raised points.
                Vector3 posIni = _movements.CurrentPos + Vector3.UnitY * 25.0f;
                Vector3 posEnd = _movements.NextPos + Vector3.UnitY * 25.0f;

                Vector3 posDelta = posIni - posEnd;
                // Nothing is applied while the current and next route points are within 1 unit of
                // each other, because the squared distance is compared with 1.
                if (posDelta.LengthSquared() > 1.0f)
                {
                    ControllerHelp.PhysicInput input = new ControllerHelp.PhysicInput();
                    input.vVelocity = _physShip.Body.Velocity;
                    input.Speed = _physShip.Speed;
                    input.vAngularVelocity = _physShip.Body.AngularVelocity;
                    input.AngSpeed = _physShip.Body.AngularVelocity.Length();
                    input.Mass = _physShip.Body.Mass;
                    input.vPosition = _physShip.Position;
                    // input is passed by ref and each helper below reads it and adds to output, so
                    // the helpers run in a fixed order and all results are applied together at the
                    // end.
                    _physShip.GetEulerAngles(ref input.vAngles);

                    ControllerHelp.PhysicOutput output = new ControllerHelp.PhysicOutput();
                    // Neutral starting factors (1) that the helpers below can change.
                    output.SpeedFriction = 1.0f;
                    output.AngularFriction = Vector3.One;

                    // Pararse
                    ControllerHelp.GointTo(ref input, ref output, posIni, posEnd, 0.03f, 0.08f);

                    // Ángulos
                    ControllerHelp.StabilizerActive(ref input, ref output, Vector2.Zero, input.Mass, 1.0f);

                    // Velocidad
                    ControllerHelp.SpeedLimit(ref input, ref output, _physShip.ShipParams.MaxSpeed * _movements.CurrentSpeedFactor);

                    // Angular Dumping
                    ControllerHelp.FrictionAngular(ref input, ref output, 1.0f, 0.10f, 0.975f);

                    // limite de jump de posición
                    ControllerHelp.PositionYLimit(ref input, ref output, -0.2f, 0.2f);         //para evitar movimientos bruscos de altura

                    // Aplicar acciones de control
                    if (_movements.Breaking)
                    {
                        // While braking, friction is applied in place of the forward push, so the
                        // two never run in the same step.
                        ControllerHelp.FrictionMovement(ref input, ref output, 0.99f, 0.0005f, 0.95f);
                    }
                    else
                    {
                        ControllerHelp.ForwardPush(ref input, ref output, 0.12f);
                    }

                    // aplicar el control de la acción sobre la fisica del objeto
                    ControllerHelp.ApplyOutputs(ref output, _physShip.Body);
                }
            }
        }

    }
}
