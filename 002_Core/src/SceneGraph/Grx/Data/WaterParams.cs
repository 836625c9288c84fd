/*
 * Holds the tuning values for a water surface effect as plain settable properties, with a default
 * set restored by SetDefault. Nothing here reads or checks the values, so whatever consumes them
 * gets exactly what was last assigned.
 */
namespace Core.SceneGraph.Grx.Data
{
    using Microsoft.Xna.Framework;

    public class WaterParams
    {
        private float bumpHeight;
        private Vector2 bumpSpeed;
        private float fresnelBias;
        private float fresnelPower;
        private float hdrMultiplier;
        private Vector3 deepWaterColor;
        private Vector3 reflectionColor;
        private Vector3 shallowWaterColor;
        private float reflectionAmount;
        private Vector2 textureScale;
        private float waterAmount;
        /// <summary>
        /// WaterTime is the only integer field and the only one SetDefault does not set, so a new
        /// instance starts it at 0 and a reset keeps its current value.
        /// </summary>
        private int _waterTime;
        private float waveAmplitude;
        private float waveFrequency;

        /// <summary>
        /// Every instance starts from the defaults rather than from zeroed fields.
        /// </summary>
        public WaterParams()
        {
            this.SetDefault();
        }

        /// <summary>
        /// Can be called again at any time to discard changes to every value except WaterTime.
        /// </summary>
        public void SetDefault()
        {
            this.bumpHeight = 0.8f;
            // Two components let the two axes differ; the default is 4000 on X and 2000 on Y.
            this.textureScale = new Vector2(4000f, 2000f);
            // The default speed moves along X only: 1.5 on X and 0 on Y.
            this.bumpSpeed = new Vector2(1.5f, 0f);
            this.fresnelBias = 0.25f;
            this.fresnelPower = 7f;
            this.hdrMultiplier = 3.4f;
            // Colours are written as 0–255 channel values and divided by 255 into the 0–1 range,
            // e.g. 59 / 255 ≈ 0.231 for the red channel of the deep colour.
            this.deepWaterColor = new Vector3(59f, 66f, 72f) / 255f;
            this.reflectionColor = new Vector3(197f, 198f, 201f) / 255f;
            this.shallowWaterColor = new Vector3(99f, 107f, 115f) / 255f;
            this.reflectionAmount = 0.05f;
            this.waterAmount = 0.25f;
            this.waveAmplitude = 0.01f;
            this.waveFrequency = 1.2f;
        }

        /// <summary>
        /// These accessors store and return the value unchanged; there is no clamping, so
        /// out-of-range values pass through as given.
        /// </summary>
        public float BumpHeight
        {
            get
            {
                return this.bumpHeight;
            }
            set
            {
                this.bumpHeight = value;
            }
        }

        public Vector2 BumpSpeed
        {
            get
            {
                return this.bumpSpeed;
            }
            set
            {
                this.bumpSpeed = value;
            }
        }

        public float FresnelBias
        {
            get
            {
                return this.fresnelBias;
            }
            set
            {
                this.fresnelBias = value;
            }
        }

        public float FresnelPower
        {
            get
            {
                return this.fresnelPower;
            }
            set
            {
                this.fresnelPower = value;
            }
        }

        public float HDRMultiplier
        {
            get
            {
                return this.hdrMultiplier;
            }
            set
            {
                this.hdrMultiplier = value;
            }
        }

        public Vector3 DeepWaterColor
        {
            get
            {
                return this.deepWaterColor;
            }
            set
            {
                this.deepWaterColor = value;
            }
        }

        public Vector3 ReflectionColor
        {
            get
            {
                return this.reflectionColor;
            }
            set
            {
                this.reflectionColor = value;
            }
        }

        public Vector3 ShallowWaterColor
        {
            get
            {
                return this.shallowWaterColor;
            }
            set
            {
                this.shallowWaterColor = value;
            }
        }

        public float ReflectionAmount
        {
            get
            {
                return this.reflectionAmount;
            }
            set
            {
                this.reflectionAmount = value;
            }
        }

        public Vector2 TextureScale
        {
            get
            {
                return this.textureScale;
            }
            set
            {
                this.textureScale = value;
            }
        }

        public float WaterAmount
        {
            get
            {
                return this.waterAmount;
            }
            set
            {
                this.waterAmount = value;
            }
        }

        /// <summary>
        /// Only assigned from outside; nothing in this class advances it.
        /// </summary>
        public int WaterTime
        {
            get
            {
                return this._waterTime;
            }
            set
            {
                this._waterTime = value;
            }
        }

        /// <summary>
        /// Like every other value, amplitude and frequency accept any float, including zero or
        /// negative numbers.
        /// </summary>
        public float WaveAmplitude
        {
            get
            {
                return this.waveAmplitude;
            }
            set
            {
                this.waveAmplitude = value;
            }
        }

        public float WaveFrequency
        {
            get
            {
                return this.waveFrequency;
            }
            set
            {
                this.waveFrequency = value;
            }
        }
    }
}
