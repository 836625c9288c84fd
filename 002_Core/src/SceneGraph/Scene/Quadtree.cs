/*
 * Front end for storing scene instances that hands every call to one root QuadtreeNode. That node
 * keeps only its parent from the bounds and level passed here, so all instances end up in the
 * root's single list. Insert uses the instance's X and Z as planar coordinates, and the node
 * writes itself into the instance's MySceneNode, which Remove later follows to find the list to
 * delete from. Queries append their matches to the caller's list.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Core;
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Scene
{
	internal class Quadtree<T> where T : Core.SceneGraph.Grx.Instance
	{
		QuadtreeNode m_root;

		public Quadtree( int maxLevels, float minx, float miny, float maxx, float maxy )
		{
			m_root = new QuadtreeNode( null, 0, minx, miny, maxx, maxy, minx, miny, maxx, maxy, maxLevels );
		}

		#region Member Functions

		public void Clear()
		{
			m_root.Clear( );
		}

		#endregion

		#region Public Properties

		public int Count
		{
			get
			{
				return m_root.Count;
			}
		}

		#endregion

		public QuadtreeNode Insert( T data )
		{
			if ( data == null )
			{
				throw new Exception( "Data null isn't valid for insert into quadtree" );
			}

			Vector3 spos;
			
			data.GetPosition( out spos );
			return m_root.Insert( data, +spos.X, +spos.Z );
		}
		
		
		/// <summary>
		/// Returns false when the instance was never inserted or is already gone; MySceneNode is
		/// left pointing at the node after removal.
		/// </summary>
		public bool Remove( T data )
		{
			if ( data == null )
			{
				throw new Exception( "Data null isn't valid for insert into quadtree" );
			}
			
			if ( data.MySceneNode!=null )
			{
				QuadtreeNode node = data.MySceneNode;
			
				if ( node.Remove( data ) )
				{
					return true;
				}
			}
			
			return false;
		}

		#region Stats

		[Conditional( "DEBUG" )]
		public void _Draw()
		{
		}
		#endregion
		
		#region Utils Functions
		
		public void GetItems(Core.SceneGraph.Grx.FlagsObject flags, List<Core.SceneGraph.Grx.Instance> items )
		{
			m_root.GetItems( flags, items );
		}

		public void GetItems(ref Ray ray, Core.SceneGraph.Grx.FlagsObject flags, List<Core.SceneGraph.Grx.Instance> items )
		{
			m_root.GetItems( ref ray, flags, items );
		}
		
		public void GetItems(ref Plane[] planes, Core.SceneGraph.Grx.FlagsObject flags, List<Core.SceneGraph.Grx.Instance> items )
		{
			m_root.GetItems( ref planes, flags, items );
		}
		
		public void GetItems(Vector3 vBoundingCorner, ref BoundingFrustum frustum, Core.SceneGraph.Grx.FlagsObject flags, List<Core.SceneGraph.Grx.Instance> items )
		{
			m_root.GetItems( ref frustum, ref vBoundingCorner, flags, items );
		}
		#endregion // Utils Functions
	}
}
