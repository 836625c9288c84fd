/*
 * Holds scene instances in a list created on the first Insert and emptied and dropped by Clear, so
 * Count reads 0 both before any insert and after a clear. Insert appends the instance, stores this
 * node as its MySceneNode and returns the node. Each GetItems overload keeps instances whose flags
 * share at least one bit with the query, optionally narrowed by a ray, plane or frustum test. It
 * appends them to the caller's list without clearing it first. The constructor keeps only the
 * parent.
 */
using System;
using System.Collections.Generic;
using Core;
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Scene
{
	internal class QuadtreeNode
	{
		private QuadtreeNode m_parent;

		List<Core.SceneGraph.Grx.Instance> m_data;
		
		public QuadtreeNode( QuadtreeNode parent, int level, float minx, float miny, float maxx, float maxy, float fixminx, float fixminy, float fixmaxx, float fixmaxy, int maxLevels )
		{
			m_parent = parent;
		}

		#region Member Functions

		public void Clear()
		{
			if (m_data!=null)
			{
				m_data.Clear( );
			}

			m_data = null;
		}

		#endregion

		#region Public Properties

		public int Count
		{
			get
			{
				return m_data!=null?m_data.Count:0;
			}
		}

		#endregion

		public QuadtreeNode Insert( Core.SceneGraph.Grx.Instance data, float x, float y )
		{
			if (m_data == null)
			{
				m_data = new List<Core.SceneGraph.Grx.Instance>( );
			}
			
			// List.Add accepts duplicates, so inserting the same instance twice lists it twice and
			// Remove deletes only one copy.
			m_data.Add( data );
			data.MySceneNode = this;
			
			return this;
		}

		public bool Remove( Core.SceneGraph.Grx.Instance data )
		{
			if ( m_data!=null && m_data.Remove( data ) )
			{
				return true;
			}
			
			return false;
		}
		
		public bool _Remove( Core.SceneGraph.Grx.Instance data )
		{
			if ( m_data!=null && m_data.Remove( data ) )
			{
				return true;
			}
			
			return false;
		}

		#region Utils Functions
		
		public void GetItems( Core.SceneGraph.Grx.FlagsObject flags, List<Core.SceneGraph.Grx.Instance> items )
		{
			if ( m_data != null )
			{
				foreach ( Core.SceneGraph.Grx.Instance obj in m_data )
				{
					// With flags 0 the AND is always 0, so nothing is returned.
					if ( ( obj.Flags & flags ) == 0 )
					{
						continue;
					}

					items.Add( obj );
				}
			}
		}
		
		public void GetItems( ref Ray ray, Core.SceneGraph.Grx.FlagsObject flags, List<Core.SceneGraph.Grx.Instance> items )
		{
			if ( m_data!=null )
			{
				foreach ( Core.SceneGraph.Grx.Instance obj in m_data )
				{
					if ( ( obj.Flags & flags ) == 0 )
					{
						continue;
					}

					// A result with no value means the ray misses the instance.
					if ( !obj.Test( ref ray ).HasValue )
					{
						continue;
					}
					
					items.Add( obj );
				}
			}
		}
		
		public void GetItems( ref Plane[] planes, Core.SceneGraph.Grx.FlagsObject flags, List<Core.SceneGraph.Grx.Instance> items )
		{
			if ( m_data!=null )
			{
				foreach ( Core.SceneGraph.Grx.Instance obj in m_data )
				{
					if ( ( obj.Flags & flags ) == 0 )
					{
						continue;
					}

					// Only instances wholly behind the planes are dropped; Front and Intersecting
					// results are kept.
					if ( obj.Test( planes ) == PlaneIntersectionType.Back )
					{
						continue;
					}
					
					items.Add( obj );
				}
			}
		}
		
		public void GetItems( ref BoundingFrustum frustum, ref Vector3 fcorner, Core.SceneGraph.Grx.FlagsObject flags, List<Core.SceneGraph.Grx.Instance> items )
		{
			if ( m_data!=null )
			{
				foreach ( Core.SceneGraph.Grx.Instance obj in m_data )
				{
					if ( ( obj.Flags & flags ) == 0 )
					{
						continue;
					}

					if ( !obj.Test( ref frustum ) )
					{
						continue;
					}
					
					items.Add( obj );
				}
			}
		}
		#endregion // Utils Functions
	}
}
