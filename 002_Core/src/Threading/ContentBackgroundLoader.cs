/*
 * Wraps one ContentManager rooted at a given directory and loads models, animations, maps and 2D
 * textures either at once or through a request queue. A synchronous call returns the asset
 * immediately; an asynchronous call only records a request for the path and returns null. Update
 * loads at most one queued request per call, and only while SetFreeLoading is true, clearing that
 * flag each time, so the caller must set it again before the next request is served. Queued loads
 * keep their assets in the ContentManager, whose cache serves a later synchronous load of the same
 * path.
 */
namespace Core.Threading
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework;

    using Microsoft.Xna.Framework.Graphics;

    using Build.Assets.Nemesis;
    using Build.Assets.Grx;

    public class ContentBackgroundLoader
    {
        public ContentBackgroundLoader(IServiceProvider serviceProvider, string rootDirectory)
        {
            _ServiceProvider = serviceProvider;
            _RootDirectory = rootDirectory;

            // Every asset this loader loads lives in this one manager, so Unload or End releases
            // them together.
            _ThreadContentManager = new ContentManager(_ServiceProvider, _RootDirectory);
            _LoadHandler = 0;
            _LoadRequests = new List<LoadRequest>(32);
        }

        /// <summary>
        /// Unloads, disposes and nulls the manager, so no load or Update call works afterwards,
        /// unlike Unload, which keeps the manager.
        /// </summary>
        public void End()
        {
            _LoadRequests.Clear();
            _ThreadContentManager.Unload();
            _ThreadContentManager.Dispose();
            _ThreadContentManager = null;
        }

        public void Unload()
        {
            _LoadRequests.Clear();
            // Drops pending requests without loading them and releases loaded assets; the manager
            // stays usable.
            if (_ThreadContentManager != null) _ThreadContentManager.Unload();
        }

        public int RequestCount()
        {
            return _LoadRequests.Count;
        }

        public Model LoadModel(string path, bool bSyncrhonous)
        {
            if (bSyncrhonous == true)
            {
                // Goes straight to the manager and bypasses the queue, so a pending request for
                // the same path stays queued.
                return _ThreadContentManager.Load<Model>(path);
            }

            // Only queued; the caller gets null now and must load the path again later to obtain
            // the asset.
            SetNewRequest(ResourceType.Model, path, bSyncrhonous);

            return null;
        }

        public AnimAsset LoadAnim(string path, bool bSyncrhonous)
        {
            if (bSyncrhonous == true)
            {
                return _ThreadContentManager.Load<AnimAsset>(path);
            }

            SetNewRequest(ResourceType.Animation, path, bSyncrhonous);

            return null;
        }

        public Texture2D LoadTexture2D(string path, bool bSyncrhonous)
        {
            if (bSyncrhonous == true)
            {
                return _ThreadContentManager.Load<Texture2D>(path);
            }

            SetNewRequest(ResourceType.Texture2D, path, bSyncrhonous);

            return null;
        }

        public AssetMap2 LoadMap2(string path, bool bSyncrhonous)
        {
            if (bSyncrhonous == true)
            {
                return _ThreadContentManager.Load<AssetMap2>(path);
            }

            SetNewRequest(ResourceType.Map, path, bSyncrhonous);

            return null;
        }

        // Return true if current path request generates error
        private bool SetNewRequest(ResourceType type, string path, bool bSyncrhonous)
        {
            bool bError = false;

            // Requests are deduplicated by exact path whatever their type; a repeat call for a
            // queued path only reads that request's ErrorLoading flag.
            bool bFound = false;
            for (int i = 0; i < _LoadRequests.Count; i++)
            {
                if (_LoadRequests[i].Path == path)
                {
                    bError = _LoadRequests[i].ErrorLoading;

                    bFound = true;
                    break;
                }
            }

            if (bFound == false)
            {
                LoadRequest req;
                req.Type = type;
                req.Path = path;
                req.ErrorLoading = false;
                req.Processing = false;
                req.Synchronous = bSyncrhonous;
                // Post-increment: the first request gets 0, the next 1, and so on; Unload does not
                // reset the counter.
                req.LoadHandler = _LoadHandler++;

                _LoadRequests.Add(req);
            }

            return bError;
        }

        public void Update()
        {
            // At most one load per call; _bFreeLoading acts as a one-shot permit that the caller
            // re-arms through SetFreeLoading.
            if (_bFreeLoading == true && _LoadRequests.Count > 0)
            {
                _bFreeLoading = false;

                // Takes the newest request, so the queue is served last in, first out: requesting
                // A then B loads B first.
                LoadRequest req = _LoadRequests[_LoadRequests.Count - 1];

                // The loaded asset is not kept here but in the manager's cache; a request of type
                // None matches no case and is just removed.
                switch (req.Type)
                {
                    case ResourceType.Model:
                        _ThreadContentManager.Load<Model>(req.Path);
                        break;

                    case ResourceType.Animation:
                        _ThreadContentManager.Load<AnimAsset>(req.Path);
                        break;

                    case ResourceType.Map:
                        _ThreadContentManager.Load<AssetMap2>(req.Path);
                        break;

                    case ResourceType.Texture2D:
                        _ThreadContentManager.Load<Texture2D>(req.Path);
                        break;
                }

                // Removal comes after the load, so if Load throws, the request stays queued and
                // _bFreeLoading stays false.
                _LoadRequests.RemoveAt(_LoadRequests.Count - 1);
            }
        }

        public enum ResourceType
        {
            None,
            Model,
            Animation,
            Map,
            Texture2D
        }

        struct LoadRequest
        {
            public ResourceType Type;
            public string Path;
            public int LoadHandler;

            public bool Synchronous;
            public bool ErrorLoading;
            public bool Processing;
        };

        /// <summary>
        /// Set to true to let the next Update load one request; Update sets it back to false.
        /// </summary>
        public bool SetFreeLoading
        {
            get { return _bFreeLoading; }
            set { _bFreeLoading = value; }
        }
        
        private IServiceProvider _ServiceProvider;
        private string _RootDirectory;
        private ContentManager _ThreadContentManager;

        private bool _bFreeLoading;
        /// <summary>
        /// Next handle number, shared across all request types.
        /// </summary>
        private int _LoadHandler;
        private List<LoadRequest> _LoadRequests;
    }
}
