using Microsoft.Xna.Framework;

namespace Core.Cameras
{
    /// <summary>
    /// Interface para las cámaras del juego.
    /// </summary>
    public interface ICamera
    {
        // Activa y desactiva la cámara
        void OnActivate();
        /// <summary>
        /// Called in pairs with OnActivate when the active camera changes.
        /// </summary>
        void OnDeactivate();

        // Return the matrix view
        Matrix View { get; }
        // Return the matrix projection
        Matrix Projection { get; }

        // Actualiza el sistema de la cámara
        void Update(int dtmsec);

    }
}
