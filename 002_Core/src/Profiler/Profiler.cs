/*
 * Measures named, nested timing sections. Chunks form trees under a root map, and _CurrentChunk is
 * a cursor that OpenChunk moves down and CloseChunk moves up. Times come from one Stopwatch
 * started in Init. Init must precede Begin, whose Reset walks _Roots, and OpenChunk, which takes
 * chunks from the pool. Calls to methods marked Conditional("PROFILER") are removed when that
 * symbol is undefined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Core.Collections;
using Core.SceneGraph.Grx;

namespace Core.Profiler
{
    public class Profiler
    {
        #region Members

        private bool                                    _Init;
        private bool                                    _Running;
        private int                                     _AnalysisTime;
        private Chunk                                   _CurrentChunk;
        private Dictionary<string, Chunk>               _Roots = null;
        private Pool<Chunk>                             _ChunkPool = null;
        private float                                   _UpdateTime;
        private Stopwatch                               _Timer = null;
        private bool                                    _Console;
        private float                                   _Line;
        private string                                  _szBuffer;

        private  static Profiler                        _Profiler = null;
        #endregion

        #region Init/Destroy
        public Profiler()
        {
            // Limpiar
            Clear();
        }

        /// <summary>
        /// The first call builds the shared profiler with a pool of 50 chunks; later calls return
        /// the same object.
        /// </summary>
        public static Profiler Instance()
        {
            if (_Profiler == null)
            {
                _Profiler = new Profiler();
                _Profiler.Init( 50 );
            }
            return _Profiler;
        }

        public void Init(int nChunkPoolSize)
        {
            if (!_Init)
            {
                _ChunkPool = new Pool<Chunk>(nChunkPoolSize);

                _Roots = new Dictionary<string, Chunk>();

                // All timestamps are read as Elapsed from this watch, so they are milliseconds
                // since Init.
                _Timer = new Stopwatch();
                _Timer.Start();
            }
        }

        [System.Diagnostics.Conditional("PROFILER")]
        public void Begin()
        {
            _Running = true;
            // Reset clears the cursor, so the frame's first OpenChunk searches the roots.
            Reset();
        }

        [System.Diagnostics.Conditional("PROFILER")]
        public void End()
        {
            _Running = false;
        }

        public void Destroy()
        {
        }
        #endregion

        #region Open/Close Chunks
        [System.Diagnostics.Conditional("PROFILER")]
        public void OpenChunk(string szName)
        {
            if (_Running)
            {
                float fTime = (float)_Timer.Elapsed.TotalMilliseconds;
                // Lookups run in a fixed order: a same-named ancestor, then the current chunk,
                // then an existing child, and only then a new pooled chunk. This order merges
                // repeated and recursive sections into one node instead of growing the tree every
                // frame.
                if (_CurrentChunk != null)
                {
                    // Comprobar si existe un ascendiente con el mismo id
                    // Si es asi, instanciar ese chunk y sumarle
                    Chunk AncestorChunk = _CurrentChunk.SeekAncestor(szName);
                    // Reopening an ancestor's name moves the cursor back up to that ancestor
                    // rather than nesting a copy under it.
                    if (AncestorChunk != null)
                    {
                        _CurrentChunk = AncestorChunk;
                        AncestorChunk.IncReferences(fTime);
                        return;
                    }

                    // Comprobar si el chunk actual tiene el mismo id
                    bool bSame = _CurrentChunk.Name.Equals(szName, StringComparison.CurrentCultureIgnoreCase);
                    // Reopening the current name only adds a reference, so CloseChunk needs one
                    // matching close per reference before the cursor leaves.
                    if (bSame)
                    {
                        _CurrentChunk.IncReferences(fTime);
                        return;
                    }

                    // Al ser un chunk hijo comprobar si existe algun chunk ya hijo del parent actual con el mismo id
                    //  Si es asi, instanciar ese chunk y sumarle
                    Chunk Exist = ExistChunk(szName, _CurrentChunk.Children);
                    if (Exist != null)
                    {
                        Exist.IncReferences(fTime);
                        _CurrentChunk = Exist;
                        return;
                    }

                    // No nos queda mas que crear uno nuevo, de los que mantenemos vivos previamente
                    Chunk pNewChunk = RequestChunk();
                    pNewChunk.Open(szName, _CurrentChunk, fTime);

                    _CurrentChunk.AddChild(pNewChunk);
                    _CurrentChunk = pNewChunk;
                }
                else
                {
                    // Es la primera insercion, y por lo tanto el primer root
                    // Comprobar no existe el chunk a insertar ya antes como root
                    Chunk Exist = ExistChunk(szName, _Roots);
                    if (Exist != null)
                    {
                        Exist.IncReferences(fTime);
                        _CurrentChunk = Exist;
                        return;
                    }

                    // Nos queda generar uno nuevo
                    Chunk pNewChunk = RequestChunk();
                    pNewChunk.Open(szName, null, fTime);

                    // ExistChunk's case-insensitive scan runs first, so names that differ only in
                    // case reuse the same root instead of adding a second key.
                    _Roots.Add(szName, pNewChunk);
                    _CurrentChunk = pNewChunk;
                }
            }
        }

        [System.Diagnostics.Conditional("PROFILER")]
        public void CloseChunk(string szName)
        {
            // A close is matched only against the current chunk's name; any other name is ignored
            // and the cursor stays.
            if (_Running)
            {
                if (_CurrentChunk != null)
                {
                    // Obtenemos tiempostamp actual
                    float fTime = (float)_Timer.Elapsed.TotalMilliseconds;

                    // Comprobar si es el mismo id del que tenemos actualmente
                    bool bSame = _CurrentChunk.Name.Equals(szName, StringComparison.CurrentCultureIgnoreCase);
                    if (bSame)
                    {
                        _CurrentChunk.Close(fTime);

                        // Si no tiene mas referencias abiertas, utilizar el parent
                        if (_CurrentChunk.References == 0)
                        {
                            // Only when no references remain does the cursor move up to the
                            // parent.
                            _CurrentChunk = _CurrentChunk.Parent;
                        }
                    }
                }
            }
        }

        #endregion

        #region Analitics
        public void StartAnalysis(int nTime)
        {
            // This only stores the value; nothing here reads _AnalysisTime.
            _AnalysisTime = nTime;
        }
        #endregion

        #region Work Methods

        protected void Reset()
        {
            _UpdateTime = 0;
            _CurrentChunk = null;

            // Only roots receive ResetUpdate; the chunks stay in the trees and are reused by name
            // next frame.
            foreach( KeyValuePair<string, Chunk> pChunk in _Roots )
            {
                Chunk h = pChunk.Value;
                h.ResetUpdate();
            }
        }

        /// <summary>
        /// Linear scan with case-insensitive comparison under the current culture; returns null
        /// when nothing matches.
        /// </summary>
        protected Chunk ExistChunk(string Name, Dictionary<string, Chunk> Map)
        {
            Chunk pResult = null;
            foreach (KeyValuePair<string, Chunk> pChunk in Map)
            {
                Chunk h = pChunk.Value;
                if (h.Name.Equals(Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    pResult = h;
                    break;
                }
            }

            return pResult;
        }

        protected Chunk RequestChunk()
        {
            //Comprobar si existe en los creados previamente alguno libre,
            //si lo hay, reutilizarlo y actualizar su info

            Chunk pNewChunk = null;
            if (_ChunkPool != null)
            {
                // Before Init, _ChunkPool is null and this returns null.
                pNewChunk = _ChunkPool.RequestElement();
            }

            return pNewChunk;
        }

        protected void ComputeUpdateTime()
        {
            foreach (KeyValuePair<string, Chunk> pChunk in _Roots)
            {
                Chunk h = pChunk.Value;
                // Adds onto _UpdateTime without clearing it and relies on Reset at Begin, so a
                // second Dump in the same frame adds the root times again.
                _UpdateTime += h.UpdateTime;
            }
        }

        protected bool CheckIntegrity()
        {
            bool bResult = true;
            foreach (KeyValuePair<string, Chunk> pChunk in _Roots)
            {
                Chunk h = pChunk.Value;
                if (!h.CheckIntegrity())
                {
                    bResult = false;
                    break;
                }
            }

            return bResult;
        }

        private void PrepareXMLInfo()
        {
            _szBuffer = "";

            // Rellenar cabecera
            _szBuffer = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

            // Data
            _szBuffer += "<DATA>";

            foreach (KeyValuePair<string, Chunk> pChunk in _Roots)
            {
                Chunk h = pChunk.Value;
                h.Write(ref _szBuffer);
            }

            // End Data
            _szBuffer += "</DATA>&";
        }
        #endregion

        #region Dump Info
        [System.Diagnostics.Conditional("PROFILER")]
        public void Dump()
        {
            // _Line is the vertical text position used by PrintMessage, restarted at the top for
            // each dump.
            _Line = 0;
            if (_Roots.Count > 0)
            {
                if (_Console)
                {
                    PrintMessage( "" );
                    PrintMessage("----------------------------------------------------------------------------------------------");
                    PrintMessage( "" );
                    PrintMessage( "PROFILER");
                    PrintMessage( "" );
                    PrintMessage( "----------------------------------------------------------------------------------------------");
                }

                // Calcular tiempo de update
                ComputeUpdateTime();

                // Imprimir chunks raices
                foreach (KeyValuePair<string, Chunk> pChunk in _Roots)
                {
                    Chunk h = pChunk.Value;
                    h.Dump(_UpdateTime, 0, _Console, ref _Line );
                }
               
                if (_Console)
                {
                    PrintMessage("----------------------------------------------------------------------------------------------");
                }

                // Console headers are one-shot: they stay off until PrintOnConsole sets _Console
                // again.
                _Console = false;
                CheckIntegrity();
            }
        }
        #endregion


        #region Properties
        public bool Running
        {
            get { return _Running; }
            set { _Running = value; }
        }
        #endregion

        private void PrintMessage(string msg)
        {
            // Draws the text on screen at the current line and writes it to standard output, then
            // moves 16 units down.
            Engine.DrawText(0, 0f, _Line, Microsoft.Xna.Framework.Color.White, 1f, msg);
            Console.WriteLine(msg);
            _Line += 16;
        }

        private void Clear()
        {
            _Init = false;
            _Running = false;
            _Console = true;
            _CurrentChunk = null;
            _AnalysisTime = 0;
            _UpdateTime = 0;
        }

        public void PrintOnConsole()
        {
            _Console = true;
        }
    }
}
