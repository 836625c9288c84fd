/*
 * Builds a hanging chain of physics bodies below a parent object and keeps it in step with that
 * parent. The constructor creates the links, joins each one to the one above with a hinge, and
 * registers them with PhysicManager. The dropped flag then decides whether bodies, hinges and
 * collisions are live. A separate cargo hinge can join another object to the tail link. Update
 * caches every link transform and the tail point so that callers can read them while the chain is
 * dropped.
 */
#region Using Directives

using System.Collections.Generic;

using JigLibX.Physics;
using JigLibX.Geometry;

using Microsoft.Xna.Framework;

using Build.Assets.Logic;

#endregion

namespace Core.Physic.PhysicObjects
{
  public class ChainObject : PhysicObject
  {
    /// <summary>
    /// Holds the parent at index 0 and then the created links, so its count is numLinks + 1; every
    /// loop that enables, disables or removes links starts at index 1 and leaves the parent alone.
    /// </summary>
    private List<PhysicObject> _links;
    /// <summary>
    /// Entry k joins _links[k] to _links[k+1], so the first hinge attaches the chain to the parent.
    /// </summary>
    private List<HingeJoint> _hinges;
    /// <summary>
    /// Holds one transform per entry of _links, written by Update in list order, so the last entry
    /// belongs to the tail link.
    /// </summary>
    private Matrix[] _linksTransform;
    /// <summary>
    /// Holds the world position of a point one link width along the tail link's local Y axis,
    /// refreshed by Update.
    /// </summary>
    private Vector3 _vLinkTail;

    // hinge de liasion chaine - relique
    private HingeJoint _hingeCargo;
    /// <summary>
    /// The object currently joined to the tail through _hingeCargo; HaveLink tests it against null.
    /// </summary>
    private PhysicObject _cargoObject;
    private PhysicObject _parent;

    /// <summary>
    /// Backs IsDropped, which gates LinksTransform and LastLinkPosition.
    /// </summary>
    private bool _bChainDropped;

    private float _widthLink;

    public ChainObject(int id, 
                       ArchetypePhysic.PhysicGroup iGroup, 
                       ArchetypePhysic.PhysicGroup iIgnoreGroup, 
                       float widthLink, 
                       int numLinks, 
                       PhysicObject parent, 
                       Vector3 position,
                       bool bDropped)
      : base(id, iGroup, iIgnoreGroup, string.Empty, true)
    {
      _parent = parent;
      _widthLink = widthLink;
      _hingeCargo = new HingeJoint();

      _links = new List<PhysicObject>(numLinks);
      _links.Add(parent);
      _hinges = new List<HingeJoint>(numLinks);

      _vLinkTail = Vector3.Zero;

      Vector3 materials = new Vector3(0.0f, 0.10f, 0.10f);

      // Each link sits one width lower and is lighter than the one above; with numLinks = 3 and
      // widthLink = 0.5, the links lie 0.5, 1.0 and 1.5 below position with masses 4, 3 and 2, and
      // only the last one is a sphere.
      for (int n = 0; n < numLinks; n++)
      {
        PhysicObject pobject;

        if (n < numLinks - 1)
        {
          pobject = new BoxObject(-1, iGroup, iIgnoreGroup, Vector3.One * widthLink, Matrix.Identity, position + new Vector3(0, -widthLink * (n + 1), 0),
                                  materials,
                                  1.0f + (float)numLinks - n);
        }
        else
        {
          pobject = new SphereObject(-1, iGroup, iIgnoreGroup, widthLink, Matrix.Identity, position + 
                                     new Vector3(0, -widthLink * (n + 1), 0),
                                     materials, 
                                     PrimitiveProperties.MassTypeEnum.Mass, 
                                     1.0f + (float)numLinks - n);
        }

        // Bodies start enabled only for a dropped chain, and every body is then set inactive
        // either way.
        if (bDropped)
        {
          pobject.Body.EnableBody();
        }
        else
        {
          pobject.Body.DisableBody();
        }

        pobject.Body.SetInactive();

        // Only the tail link can collide, and only when the chain starts dropped; collisions stay
        // off for all other links.
        if (n == numLinks - 1)
        {
          pobject.Body.ActiveCollisions = bDropped;
        }
        else
        {
          pobject.Body.ActiveCollisions = false;
        }

        pobject.Body.ApplyGravity = true;
        _links.Add(pobject);
      }

      float linkFriction = 0.95f;
      // Hinge i joins _links[i-1] to _links[i]. The first hinge, attached to the parent, gets
      // different arguments from the rest. Hinges are switched on here only for a dropped chain;
      // otherwise EnableLinks does it later.
      for (int i = 1; i <= numLinks; ++i)
      {
        HingeJoint hinge = new HingeJoint();

        if (i == 1)
        {
          hinge.Initialise(_links[i - 1].Body, _links[i].Body, Vector3.Backward, new Vector3(0, -widthLink, 0),
            0.01f, 1.0f, 1.0f, 0.1f, 0.0f, false, 1.0f, linkFriction);
        }
        else
        {
          hinge.Initialise(_links[i - 1].Body, _links[i].Body, Vector3.Backward, new Vector3(0, -widthLink, 0),
            0.1f, 1.0f, 1.0f, 0.1f, 0.0f, true, linkFriction, linkFriction);
        }

        if (bDropped)
        {
          hinge.EnableController();
          hinge.EnableHinge();
        }
        _hinges.Add(hinge);
      }

      // Sized to match _links, parent included.
      _linksTransform = new Matrix[numLinks + 1];
      _bChainDropped = bDropped;

      // Gestion ignore groups
      for (int i = 1; i < Links.Count; ++i)
      {
        // The parent at index 0 is not registered here.
        PhysicManager.Instance.AddIgnoreGroups(Links[i], iIgnoreGroup);
        PhysicManager.Instance.AddPhysicObject(Links[i]);
      }
    }

    public override void Clear()
    {
      // The parent at index 0 stays registered and enabled.
      for (int i = 1; i < Links.Count; ++i)
      {
        PhysicManager.Instance.RemoveObject(Links[i]);
      }

      // hinge cargo
      if (_hingeCargo != null)
      {
        _hingeCargo.DisableHinge();
        _hingeCargo.DisableController();
        _hingeCargo = null;
      }

      // liens
      for (int i = 1; i < _links.Count; ++i)
      {
        _links[i].Body.DisableBody();
      }
      _links.Clear();

      // hinges
      for (int i = 0; i < _hinges.Count; ++i)
      {
        _hinges[i].DisableHinge();
        _hinges[i].DisableController();
      }
      _hinges.Clear();

      _cargoObject = null;

      // Removes this object's own skin and body once the links and hinges are shut down.
      JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(Skin);
      JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.RemoveBody(Body);

      base.Clear();
    }

    public Matrix[] LinksTransform
    {
      get
      {
        // Returns null while the chain is not dropped, so callers must check before indexing.
        if (IsDropped)
          return _linksTransform;
        
        return null;
      }
    }

    public bool LastLinkPosition(out Vector3 pos)
    {
      // Returns false with a zero vector while the chain is not dropped.
      if (IsDropped)
      {
        pos = _vLinkTail;
        return true;
      }
      else
      {
        pos = Vector3.Zero;
        return false;
      }
    }

    public void DropChain(bool bValue)
    {
      // Dropping while the cargo hinge is engaged changes neither the links nor the flag. Passing
      // false always disables the links and clears the flag.
      bool bDrop = true;

      if (bValue)
      {
        if (_hingeCargo != null && _hingeCargo.HingeEnabled)
        {
          bDrop = false;   // on casse une hinge de cargo, on ne rend pas la chaine, elle se dropera une seconde plus tart.
        }
        else
        {
          EnableLinks(bValue);
        }
      }
      else
      {
        EnableLinks(bValue);
      }

      if (bDrop)
        _bChainDropped = bValue;
    }

    public void EnableLinks(bool bEnable)
    {
      // Disabling also breaks the cargo hinge, not just switches it off; enabling only turns its
      // controller on.
      if (_hingeCargo != null && _hingeCargo.HingeEnabled)
      {
        if (bEnable)
        {
          _hingeCargo.EnableController();
        }
        else
        {
          _hingeCargo.DisableController();
          _hingeCargo.DisableHinge();
          _hingeCargo.Break();
        }
      }

      for (int i = 0; i < _hinges.Count; ++i)
      {
        if (bEnable)
        {
          _hinges[i].EnableHinge();
          _hinges[i].EnableController();
        }
        else
        {
          _hinges[i].DisableHinge();
          _hinges[i].DisableController();
        }
      }

      // Index 0 is skipped, so the parent body is never toggled.
      for (int i = 1; i < _links.Count; ++i)
      {
        if (bEnable)
        {
          _links[i].Body.EnableBody();
        }
        else
        {
          _links[i].Body.DisableBody();
        }
      }

      // Disabling leaves the tail's collision flag as it was.
      if (bEnable)
        _links[(_links.Count - 1)].ActiveCollision = true;
    }

    public bool IsDropped
    {
      get { return _bChainDropped; }
    }

    public void LinkTo(PhysicObject physicObject)
    {
      // physicObject peut etre null !
      if (physicObject != null)
      {
        // on lie le physic object   
        physicObject.JointTo(_hingeCargo, _links[(_links.Count - 1)].Body, false);
        // The cargo hinge is switched on only after being joined to the tail link body; a null
        // argument leaves the current cargo untouched.
        _hingeCargo.EnableController();
        _hingeCargo.EnableHinge();
        _cargoObject = physicObject;
      }
    }

    public void Unlink()
    {
      if (_hingeCargo != null)
      {
        // The hinge is only disabled here, not broken as in EnableLinks, and clearing _cargoObject
        // makes HaveLink false.
        _hingeCargo.DisableHinge();
        _hingeCargo.DisableController();
        _cargoObject = null;
      }
    }

    public bool HaveLink
    {
      get { return (_cargoObject != null); }
    }

    public override void SetPosition(Vector3 pos)
    {
      // The chain is moved before the base object in all three overloads.
      SetPositionChain(pos);
      base.SetPosition(pos);
    }

    public override void SetPosition(ref Vector3 pos)
    {
      SetPositionChain(pos);
      base.SetPosition(ref pos);
    }

    public override void SetMatrix(ref Matrix mat44)
    {
      SetPositionChain(mat44.Translation);
      base.SetMatrix(ref mat44);
    }

    public override void Update()
    {
      int index = 0;
      foreach (PhysicObject physicObject in _links)
      {
        physicObject.GetXForm(out _linksTransform[index++]);
      }

      // With widthLink = 0.5, this is the local point (0, 0.5, 0), which the tail link's transform
      // then carries into world space.
      _vLinkTail = Vector3.UnitY * _widthLink;
      Vector3.Transform(ref _vLinkTail, ref _linksTransform[_linksTransform.Length - 1], out _vLinkTail);

      // la derniere ce fait balader par le centre de masse
      // hinge de cargo
      if (_hingeCargo != null)
      {
        // While the cargo controller runs, it receives the parent's velocity on every update.
        if (_hingeCargo.IsControllerEnabled && _parent != null)
        {
          _hingeCargo.SetParentVelocity(_parent.Velocity);
        }
      }

      base.Update();
    }

    /// <summary>
    /// Exposes the live list, including the parent at index 0.
    /// </summary>
    internal List<PhysicObject> Links
    {
      get { return _links; }
    }

    private void SetPositionChain(Vector3 pos)
    {
      int index = 0;

      // Every link except the parent, and the cargo if present, is placed at the same point pos;
      // they are not spread one width apart as in the constructor.
      foreach (PhysicObject physicObject in _links)
      {
        if (index > 0)
        {
          physicObject.SetPosition(pos);
        }
        index ++;
      }

      if (_cargoObject != null)
      {
        _cargoObject.SetPosition(pos);
      }
    }
  }
}
