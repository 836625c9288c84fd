/*
 * Hands out UI controls from pools filled once at construction, one pool per control type, and
 * keeps a live count per type. Create methods take a control from its pool, raise that type's
 * count and build it, looking up strings by table and code in tables registered with
 * AddControlTable. DestroyControl resets a control, returns it to its type's pool and lowers the
 * count. Tables must be added before any button or picture refers to them, since a table's index
 * is its order of registration.
 */
namespace Core.UI
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Core;
    using Core.Collections;
    using Core.UI.Controls;

    public class ControlMgr
    {
        /// <summary>
        /// Live counts per type; they change only in the create and destroy methods or through the
        /// public setters, which leave the pools untouched.
        /// </summary>
        private int _Buttons;
        private Dictionary<Control.ControlType, SmartPool<Control>> _ControlCollections;
        private List<string[]> _ControlTable;
        private int _Labels;
        private int _Pictures;
        private int _Canvases;
        /// <summary>
        /// Pool sizes in the order of the type list in CreateControlPools: 60 buttons, 70 labels,
        /// 71 canvases and 205 pictures.
        /// </summary>
        private int[] MaxControls = new int[] { 60, 70, 0x47, 0xcd };

        public ControlMgr()
        {
            this.CreateControlPools();
            this._Canvases = 0;
            this._Buttons = 0;
            this._Labels = 0;
            this._Pictures = 0;
        }

        public void AddControlTable(string[] ControlTable)
        {
            this._ControlTable.Add(ControlTable);
        }

        private void CreateControlPools()
        {
            // The 9 is only an initial capacity; more tables can still be added.
            this._ControlTable = new List<string[]>(9);
            List<Control.ControlType> list = new List<Control.ControlType>();
            list.Add(Control.ControlType.Button);
            list.Add(Control.ControlType.Label);
            list.Add(Control.ControlType.Canvas);
            list.Add(Control.ControlType.Picture);
            int sizeIndex = 0;
            this._ControlCollections = new Dictionary<Control.ControlType, SmartPool<Control>>();
            foreach (Control.ControlType type in list)
            {
                // sizeIndex walks MaxControls in step with the list, so the list must not hold
                // more types than MaxControls has sizes.
                int max = this.MaxControls[sizeIndex++];
                SmartPool<Control> pool = new SmartPool<Control>(max);
                // Each pool is filled to capacity here, so controls are allocated only at
                // construction, never when created.
                Control[] objects = this.AllocateControls(type, max);
                pool.AddObjects(objects);
                this._ControlCollections.Add(type, pool);
            }
        }

        private Control[] AllocateControls(Control.ControlType type, int count)
        {
            Control[] controlArray = null;
            switch (type)
            {
                case Control.ControlType.Button:
                    {
                        // The array is typed Button[] but held as Control[]; storing any other
                        // control type in it would throw ArrayTypeMismatchException, and the same
                        // holds for the other cases.
                        controlArray = new Button[count];
                        for (int i = 0; i < count; i++)
                        {
                            controlArray[i] = new Button();
                        }
                        break;
                    }
                case Control.ControlType.Label:
                    {
                        controlArray = new Label[count];
                        for (int j = 0; j < count; j++)
                        {
                            controlArray[j] = new Label();
                        }
                        break;
                    }
                case Control.ControlType.Canvas:
                    {
                        controlArray = new Canvas[count];
                        for (int k = 0; k < count; k++)
                        {
                            controlArray[k] = new Canvas();
                        }
                        break;
                    }
                case Control.ControlType.Picture:
                    {
                        controlArray = new Picture[count];
                        for (int n = 0; n < count; n++)
                        {
                            controlArray[n] = new Picture();
                        }
                        break;
                    }
                // An unlisted type yields null.
                default:
                    break;
            }
            return controlArray;
        }

        public Button CreateButton(Button.ButtonType buttonType, int table, int code, bool bOpaque)
        {
            // Buttons and pictures default to depth 0.8, canvases to 1.
            return this.CreateButton(buttonType, table, code, 0.8f, bOpaque);
        }

        public Button CreateButton(Button.ButtonType buttonType, int table, int code, float fDepth, bool bOpaque)
        {
            // The count rises before the control is fetched, and a buttonType with no case leaves
            // the button unbuilt but still counted.
            this._Buttons++;
            Button button = this.CreateControl(Control.ControlType.Button) as Button;
            switch (buttonType)
            {
                case Button.ButtonType.SingleButton:
                    button.BuildSingleButton(0, this._ControlTable[table][code], fDepth, code, bOpaque);
                    break;

                case Button.ButtonType.StateButton:
                    // A state button uses the same table string for state 0 and state 1.
                    button.BuildStateButton(0, this._ControlTable[table][code], 1, this._ControlTable[table][code], fDepth, code, bOpaque);
                    break;
            }
            return button;
        }

        public Canvas CreateCanvas(int idTexture, int nOffsetX, int nOffsetY, int nSizeX, int nSizeY, bool bOpaque)
        {
            return this.CreateCanvas(idTexture, nOffsetX, nOffsetY, nSizeX, nSizeY, 1f, bOpaque);
        }

        public Canvas CreateCanvas(int idTexture, int nOffsetX, int nOffsetY, int nSizeX, int nSizeY, float fDepth, bool bOpaque)
        {
            this._Canvases++;
            Canvas canvas = this.CreateControl(Control.ControlType.Canvas) as Canvas;
            canvas.Build(idTexture, nOffsetX, nOffsetY, nSizeX, nSizeY, fDepth, bOpaque);
            return canvas;
        }

        /// <summary>
        /// Adds another texture region to an existing canvas without changing any count.
        /// </summary>
        public void AddTextureToCanvas(Canvas canvas, int idTexture, int nOffsetX, int nOffsetY, int nSizeX, int nSizeY, float fDepth)
        {
            canvas.AddTexture(idTexture, nOffsetX, nOffsetY, nSizeX, nSizeY, fDepth);
        }

        public Picture CreatePicture(int idTexture, int nTable, int code, bool bOpaque)
        {
            return this.CreatePicture(idTexture, nTable, code, 0.8f, bOpaque);
        }

        public Picture CreatePicture(int idTexture, int nTable, int code, float fDepth, bool bOpaque)
        {
            this._Pictures++;
            Picture picture = this.CreateControl(Control.ControlType.Picture) as Picture;
            picture.Build(idTexture, this._ControlTable[nTable][code], fDepth, code, bOpaque);
            return picture;
        }

        public bool SetIconToPicture(Picture picture, int idTexture, int nTable, int code)
        {
            // Changes the picture's icon in place and returns whatever SetPicture reports.
            return picture.SetPicture(idTexture, this._ControlTable[nTable][code], code);
        }

        public Label CreateLabel(float fDepth, bool bOpaque)
        {
            this._Labels++;
            Label label = this.CreateControl(Control.ControlType.Label) as Label;
            label.Build(fDepth, bOpaque);
            return label;
        }

        public void DestroyControl(Control control, bool bFade)
        {
            // A null control is ignored.
            if (control != null)
            {
                // The control is reset before it goes back to the pool of its own Type, and only
                // that type's count drops.
                control.Reset(bFade);
                this._ControlCollections[control.Type].ReleaseObject(control);
                switch (control.Type)
                {
                    case Control.ControlType.Button:
                        this._Buttons--;
                        break;

                    case Control.ControlType.Canvas:
                        this._Canvases--;
                        break;

                    case Control.ControlType.Picture:
                        this._Pictures--;
                        break;

                    case Control.ControlType.Label:
                        this._Labels--;
                        break;
                }
            }
        }

        private Control CreateControl(Control.ControlType type)
        {
            // Throws KeyNotFoundException for a type without a pool; the as casts in the callers
            // rely on each pool holding only its own type.
            return this._ControlCollections[type].GetObject();
        }

        public int Labels
        {
            get
            {
                return this._Labels;
            }
            set
            {
                this._Labels = value;
            }
        }

        public int Buttons
        {
            get
            {
                return this._Buttons;
            }
            set
            {
                this._Buttons = value;
            }
        }

        public int Canvases
        {
            get
            {
                return this._Canvases;
            }
            set
            {
                this._Canvases = value;
            }
        }

        public int Pictures
        {
            get
            {
                return this._Pictures;
            }
            set
            {
                this._Pictures = value;
            }
        }
    }
}
