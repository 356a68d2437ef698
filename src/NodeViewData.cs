/*
 * Holds the editable tree behind the view. Each node keeps its config, parent link, ordered
 * children and label, plus flags and boxes that layout and drawing fill in. InsertChild and
 * RemoveChild keep the parent link in step with the child list. Changing Label raises events so
 * listeners can redo the layout and refresh the property panel, and NodeProps exposes that label
 * to a property grid.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace BehaviorTreeTool
{
	public delegate void OnLayoutChanged( NodeViewData node );
	public delegate void OnPropRefresh( NodeViewData node );

	/// <summary>
	/// 属性面板中编辑的结点属性
	/// </summary>
	public class NodeProps
	{
		NodeViewData m_node;

		public NodeProps( NodeViewData node )
		{
			m_node = node;
		}

		[Description( "结点名称" )]
		public string Name
		{
			get
			{
				return m_node.Label;
			}
			set
			{
				m_node.Label = value;
			}
		}
	}

	/// <summary>
	/// 计划树中的一个结点
	/// </summary>
	public class NodeViewData
	{
		BehaviorTreeNodeConfig m_config;
		NodeViewData m_parent;
		List<NodeViewData> m_children = new List<NodeViewData>();
		string m_label;
		NodeProps m_props;

		public event OnLayoutChanged LayerOutChangedEvent;
		public event OnPropRefresh PropRefreshEvent;

		/// <summary>
		/// config 为 null 时是根结点
		/// </summary>
		public NodeViewData( BehaviorTreeNodeConfig config )
		{
			m_config = config;
			m_props = new NodeProps( this );

			if ( config != null )
			{
				m_label = config.Name;
			}
		}

		public NodeViewData Parent
		{
			get
			{
				return m_parent;
			}
		}
		public List<NodeViewData> Children
		{
			get
			{
				return m_children;
			}
		}
		public string Label
		{
			get
			{
				return m_label;
			}
			set
			{
				// Setting the same text raises no events, so an unchanged edit causes no relayout.
				if ( m_label == value )
					return;

				m_label = value;

				// 名称改变后结点大小可能改变
				if ( LayerOutChangedEvent != null )
				{
					LayerOutChangedEvent( this );
				}
				if ( PropRefreshEvent != null )
				{
					PropRefreshEvent( this );
				}
			}
		}
		public string ToolTip
		{
			get
			{
				return m_config == null ? m_label : m_config.Name + ": " + m_label;
			}
		}
		public object Props
		{
			get
			{
				return m_props;
			}
		}

		public bool IsSelected { get; set; }
		public bool IsDragged { get; set; }
		public bool IsCollapsed { get; set; }

		/// <summary>
		/// 结点自身的框(图坐标)
		/// </summary>
		public RectangleF BoundingBox { get; internal set; }
		/// <summary>
		/// 结点分支布局后的框(图坐标)
		/// </summary>
		public RectangleF LayerOutBox { get; internal set; }
		/// <summary>
		/// 结点最后一次绘制时在视图中的框(视图坐标)
		/// </summary>
		internal RectangleF ViewBox { get; set; }

		public int IndexOfParent()
		{
			return m_parent == null ? -1 : m_parent.m_children.IndexOf( this );
		}
		/// <summary>
		/// 插入子结点, index 为 -1 时添加到最后
		/// </summary>
		public void InsertChild( NodeViewData node , int index )
		{
			// Any negative index appends. The node is not detached from an earlier parent here, so
			// callers remove it first.
			if ( index < 0 )
			{
				m_children.Add( node );
			}
			else
			{
				m_children.Insert( index , node );
			}

			node.m_parent = this;
		}
		public void RemoveChild( NodeViewData node )
		{
			if ( m_children.Remove( node ) )
			{
				node.m_parent = null;
			}
		}
		/// <summary>
		/// 是否还能挂 count 个子结点
		/// </summary>
		public bool AcceptsChildren( int count )
		{
			// A null config, which marks the root, accepts any count. Otherwise the count must fit
			// the free slots: an Inverter with limit 1 and no children accepts 1 but not 2.
			return m_config == null || count <= m_config.Style.m_maxChildrenCount - m_children.Count;
		}
		/// <summary>
		/// 结点能否单独从树中删除: 父结点要能接下它的子结点
		/// </summary>
		public bool CanRemoveFromTree()
		{
			// The node's own slot frees up, so the parent must take one fewer than the node's
			// children. A Sequence with two children under an Inverter asks for 1 against 1 - 1 =
			// 0 free slots and is refused. A node without a parent, such as the root, is refused
			// too.
			return m_parent != null && m_parent.AcceptsChildren( m_children.Count - 1 );
		}
		/// <summary>
		/// 从树中单独删除结点, 它的子结点按顺序占据它的位置
		/// </summary>
		/// <param name="owner">调用者都传 null</param>
		public bool RemoveFromTree( object owner )
		{
			if ( !CanRemoveFromTree() )
				return false;

			NodeViewData parent = m_parent;
			int index = IndexOfParent();

			parent.RemoveChild( this );

			foreach ( NodeViewData child in m_children )
			{
				// The index advances so the children keep their order in the node's former slot.
				parent.InsertChild( child , index++ );
			}

			m_children.Clear();

			return true;
		}
		/// <summary>
		/// node 是否为本结点或其下的结点
		/// </summary>
		public bool IsSubNode( NodeViewData node )
		{
			if ( node == this )
				return true;

			foreach ( NodeViewData child in m_children )
			{
				if ( child.IsSubNode( node ) )
					return true;
			}

			return false;
		}
		public NodeViewData Clone()
		{
			// A clone copies only the config and label: no parent, children, flags, boxes or event
			// subscribers.
			NodeViewData node = new NodeViewData( m_config );
			node.m_label = m_label;
			return node;
		}
		public NodeViewData CloneBranch()
		{
			NodeViewData node = Clone();

			foreach ( NodeViewData child in m_children )
			{
				node.InsertChild( child.CloneBranch() , -1 );
			}

			return node;
		}
		/// <summary>
		/// 收缩框(图坐标), 在结点右端中间
		/// </summary>
		public RectangleF GetCollaspedRect()
		{
			RectangleF box = BoundingBox;
			// A 12 by 12 square 4 units in from the right edge and centred vertically: for a 100
			// by 40 box at (0, 0) it spans x 84 to 96 and y 14 to 26.
			return new RectangleF( box.Right - 16 , box.Top + box.Height * 0.5f - 6 , 12 , 12 );
		}
		/// <summary>
		/// 找到视图坐标 point 下的结点
		/// </summary>
		public NodeViewData GetNodeByPoint( PointF point )
		{
			// Hit testing uses ViewBox from the last draw and checks a node before its children.
			// Children of a collapsed node are skipped because their boxes are stale.
			if ( ViewBox.Contains( point ) )
				return this;

			if ( IsCollapsed )
				return null;

			foreach ( NodeViewData child in m_children )
			{
				NodeViewData node = child.GetNodeByPoint( point );

				if ( node != null )
					return node;
			}

			return null;
		}
	}
}
