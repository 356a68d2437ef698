/*
 * Draws an editable tree of NodeViewData through a NodeLayoutManager, and lets the user pan, zoom,
 * select, collapse, delete and rearrange nodes with the mouse and keyboard. Mouse and drag events
 * set the hovered, selected, dragged and drop-target nodes. OnPaint draws arrows on the sides of
 * the target that are allowed and records the side under the pointer in m_dragAttachMode.
 * OnMouseUp or the DragDrop handler then reads that side to move the dragged node or insert a new
 * one from a dropped BehaviorTreeNodeConfig. New nodes are wired with InitNodeEvent or
 * InitTreeEvent, so their layout and property changes reach this control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace BehaviorTreeTool
{
	public class BehaviorTreeView : UserControl
	{
		/// <summary>
		/// Set when a node drag starts: 0 with no modifier (preview via Clone, move via
		/// RemoveFromTree), 1 with Control (a CloneBranch copy is inserted on release), 2 with
		/// Shift (the node is moved with RemoveChild and may not land inside itself).
		/// </summary>
		int m_dragBranch;
		/// <summary>
		/// Cleared on mouse down and set once a node drag or a pan starts, so OnMouseClick can
		/// ignore the release that ends a drag.
		/// </summary>
		bool m_wasDragged;
		/// <summary>
		/// The modifier flags are kept by OnKeyDown and OnKeyUp. They pick m_dragBranch when a drag
		/// starts, and Shift also makes Delete remove the children.
		/// </summary>
		bool m_keyControlIsDown;
		bool m_keyShiftIsDown;
		/// <summary>
		/// When true, the next mouse move only resyncs m_lastMousePosition, so that move does not
		/// pan by the distance from a stale position.
		/// </summary>
		bool m_lostFocus;

		/// <summary>
		/// Set only inside OnPaint, so a release or drop acts on the side that was highlighted in
		/// the last paint; None means nothing is attached.
		/// </summary>
		NodeAttachMode m_dragAttachMode;

		/// <summary>
		/// Last pointer position in client coordinates; used for pan deltas and, converted to graph
		/// coordinates, for the arrow hit tests in OnPaint.
		/// </summary>
		PointF m_lastMousePosition;

		/// <summary>
		/// Has a null parent, so it cannot be deleted, wrapped or given siblings; only the Right
		/// arrow can be offered on it.
		/// </summary>
		NodeViewData m_rootNode;
		/// <summary>
		/// The IsSelected flag is shared by the hovered, selected and drop-target nodes, so each
		/// setter clears it only when no other role still holds the node.
		/// </summary>
		NodeViewData m_dragTargetNode;
		/// <summary>
		/// Node being moved inside this view by a left-button drag; null when no node drag is
		/// active.
		/// </summary>
		NodeViewData m_draggedNode;
		NodeViewData m_selectedNode;
		NodeViewData m_pickingNode;
		/// <summary>
		/// Node type carried by a drag from a TreeNode list; set in DragEnter, read in OnPaint and
		/// DragDrop, cleared on drop or leave.
		/// </summary>
		BehaviorTreeNodeConfig m_dragSourceNodeConfig;

		/// <summary>
		/// Holds Offset and Scale, which map graph coordinates to the view (view = Offset + graph ×
		/// Scale, as the preview placement uses), and re-lays out the main tree whenever it is
		/// marked changed.
		/// </summary>
		NodeLayoutManager m_layerOutManager;
		/// <summary>
		/// Preview of the dragged node or branch drawn at the pointer; exists only from drag start
		/// until mouse up.
		/// </summary>
		NodeLayoutManager m_movedNodeGraph;

		IContainer components;
		ToolTip toolTip;

		/// <summary>
		/// Shared by the main layout and every preview layout to draw edges.
		/// </summary>
		static Pen m_edgePen = new Pen( Brushes.Black , 2f );

		public BehaviorTreeView()
		{
			InitializeComponent();

			// The root is built from a null config and its label is set here.
			m_rootNode = new NodeViewData( null );
			m_rootNode.Label = "根结点";

			m_layerOutManager = new NodeLayoutManager( m_rootNode , m_edgePen );
		}

		/// <summary>
		/// 获取计划树根结点
		/// </summary>
		public NodeViewData RootNode
		{
			get
			{
				return m_rootNode;
			}
		}
		/// <summary>
		/// 当鼠标悬停时
		/// </summary>
		public void SetPickingNode( NodeViewData node )
		{
			// Returning early keeps the tooltip from being shown again on every move over the same
			// node.
			if ( m_pickingNode == node )
				return;

			if ( m_pickingNode != null && m_pickingNode != m_selectedNode )
			{
				m_pickingNode.IsSelected = false;
			}

			m_pickingNode = node;

			if ( m_pickingNode != null )
			{
				m_pickingNode.IsSelected = true;

				// Shown just below the pointer: Mono places a tip shown without a point under the
				// pointer, where it hides itself at once.
				Point pointer = PointToClient( MousePosition );
				toolTip.Show( node.ToolTip , this , pointer.X , pointer.Y + 20 );
			}
			else
			{
				toolTip.Hide( this );
			}

			Invalidate();
		}
		/// <summary>
		/// 当选中节点时
		/// </summary>
		public void SetSelectedNode( NodeViewData node )
		{
			// A selected node hands its Props to the main form's property window; null clears that
			// window.
			if ( m_selectedNode == node )
				return;

			if ( m_selectedNode != null && m_selectedNode != m_pickingNode )
			{
				m_selectedNode.IsSelected = false;
			}

			m_selectedNode = node;

			if ( node != null )
			{
				node.IsSelected = true;

				MainForm.GetInstance().PropertyWnd.SetProps( node.Props );
			}
			else
			{
				MainForm.GetInstance().PropertyWnd.SetProps( null );
			}

			Invalidate();
		}
		public NodeViewData GetSelectedNode()
		{
			return m_selectedNode;
		}
		/// <summary>
		/// 当拖拽某节点时
		/// </summary>
		public void SetDraggedNode( NodeViewData node )
		{
			if ( m_draggedNode == node )
				return;

			if ( m_draggedNode != null )
			{
				m_draggedNode.IsDragged = false;
			}

			m_draggedNode = node;

			if ( m_draggedNode != null )
			{
				m_draggedNode.IsDragged = true;
			}

			Invalidate();
		}
		/// <summary>
		/// 当拖拽目标是某节点时
		/// </summary>
		public void SetDragTargetNode( NodeViewData node )
		{
			if ( m_dragTargetNode == node )
				return;

			// The drop target keeps its highlight if it is also the hovered or selected node.
			if ( m_dragTargetNode != null && m_dragTargetNode != m_selectedNode && m_dragTargetNode != m_pickingNode )
			{
				m_dragTargetNode.IsSelected = false;
			}

			m_dragTargetNode = node;

			if ( m_dragTargetNode != null )
			{
				m_dragTargetNode.IsSelected = true;
			}

			Invalidate();
		}
		/// <summary>
		/// 删除节点
		/// </summary>
		/// <param name="node">搜索的节点</param>
		/// <param name="deleteChildren">是否删除子节点</param>
		public bool DeleteNode( NodeViewData node , bool deleteChildren )
		{
			// Null and the root (no parent) are refused with false, which the Delete key uses to
			// skip the redraw.
			if ( node == null || node.Parent == null )
				return false;

			if ( deleteChildren ) //删除子节点
			{
				// The children are copied first because each recursive call removes a child from
				// node.Children, which would change the list during the foreach.
				List<NodeViewData> arrDelChildren = new List<NodeViewData>();

				foreach ( NodeViewData child in node.Children )
				{
					arrDelChildren.Add( child );
				}

				// Recursion removes the subtree depth first, so every descendant is gone before
				// its parent.
				foreach ( NodeViewData child in arrDelChildren )
				{
					DeleteNode( child , deleteChildren );
				}
			}

			//从节点父结点中删除节点
			if ( node.RemoveFromTree( null ) == false )
				return false;

			// Every role that pointed at the removed node is cleared through its setter, which
			// also resets its flags and tooltip.
			if ( node == m_dragTargetNode ) //如果拖拽到目标节点
			{
				SetDragTargetNode( null );
			}
			if ( node == m_pickingNode ) //如果鼠标悬停的节点
			{
				SetPickingNode( null );
			}
			if ( node == m_selectedNode ) //如果节点选中
			{
				SetSelectedNode( null );
			}
			if ( node == m_draggedNode ) //如果节点被拖拽
			{
				SetDraggedNode( null );
			}

			return true;
		}
		/// <summary>
		/// 清除所有数据,并显示"根结点"
		/// </summary>
		public void ReloadContents()
		{
			// The role fields are reset directly rather than through the setters, and the root
			// object is reused, so whatever children it now holds are laid out, centred and wired
			// below.
			m_movedNodeGraph = null;
			m_dragTargetNode = null;
			m_draggedNode = null;
			m_selectedNode = null;
			m_pickingNode = null;

			m_dragSourceNodeConfig = null;
			m_wasDragged = false;
			m_dragBranch = 0;
			m_dragAttachMode = NodeAttachMode.None;

			// The root is centred by its laid-out box, so the new tree is laid out first.
			using ( Graphics graphics = CreateGraphics() )
			{
				m_layerOutManager.UpdateLayout( graphics );
			}
			CenterNode( m_rootNode );

			// Wires every node of the loaded tree to this control's layout and property handlers.
			InitTreeEvent( m_rootNode );

			Invalidate();
		}
		/// <summary>
		/// 当节点布局改变时
		/// </summary>
		/// <param name="node"></param>
		internal void OnNodeLayerOutChanged( NodeViewData node )
		{
			// Only marks the layout; the actual recomputation waits for the next OnPaint.
			m_layerOutManager.MarkLayoutChanged();
			Invalidate();
		}
		/// <summary>
		/// 当节点属性刷新时
		/// </summary>
		/// <param name="node"></param>
		internal void OnNodePropRefresh( NodeViewData node )
		{
			// Setting null and then the props again means the window receives a change of object
			// instead of the same object twice.
			if ( m_selectedNode == node && node != null )
			{
				MainForm.GetInstance().PropertyWnd.SetProps( null );
				MainForm.GetInstance().PropertyWnd.SetProps( node.Props );
			}
		}

		internal void InitNodeEvent( NodeViewData node )
		{
			node.LayerOutChangedEvent += new OnLayoutChanged( OnNodeLayerOutChanged );
			node.PropRefreshEvent += new OnPropRefresh( OnNodePropRefresh );
		}
		/// <summary>
		/// Wires the node first and then each child, recursing over the whole subtree.
		/// </summary>
		internal void InitTreeEvent( NodeViewData node )
		{
			InitNodeEvent( node );

			foreach ( NodeViewData child in node.Children )
			{
				InitTreeEvent( child );
			}
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );

			// Converted before any re-layout; the same graph point feeds the hover drawing, the
			// arrow hit tests and the preview placement.
			PointF graphMousePosition = m_layerOutManager.ViewToGraph( m_lastMousePosition );

			if ( m_layerOutManager.LayoutChanged ) //如果布局被更改
			{
				m_layerOutManager.UpdateLayout( e.Graphics );
			}

			m_layerOutManager.DrawGraph( e.Graphics , graphMousePosition ); //绘制里层中所有结点

			if ( m_dragTargetNode != null )
			{
				RectangleF targetNodeBounds = m_dragTargetNode.BoundingBox;
				float targetCenterX = targetNodeBounds.Left + targetNodeBounds.Width * 0.5f;
				// Example: a target 40 high gives (40 − 6 − 6) × 0.5 = 14, so arrows span 28 units
				// with a 6-unit margin in their 20-unit strips.
				float arrowSize = ( targetNodeBounds.Height - 6.0f - 6.0f ) * 0.5f;

				// Hot zones 20 units deep. For a 100×40 box at the origin: top (20,0,60,20),
				// bottom (20,20,60,20), left (0,0,20,40), right (80,0,20,40). Top and bottom are
				// inset so they never overlap the side strips.
				RectangleF topRect = new RectangleF( targetNodeBounds.X + 20 , targetNodeBounds.Top , targetNodeBounds.Width - 20 - 20 , 20 );
				RectangleF bottomRect = new RectangleF( targetNodeBounds.X + 20 , targetNodeBounds.Bottom - 20 , targetNodeBounds.Width - 20 - 20 , 20 );
				RectangleF leftRect = new RectangleF( targetNodeBounds.X , targetNodeBounds.Y , 20 , targetNodeBounds.Height );
				RectangleF rightRect = new RectangleF( targetNodeBounds.X + targetNodeBounds.Width - 20 , targetNodeBounds.Y , 20 , targetNodeBounds.Height );

				bool topEnabled = false;
				bool bottomEnabled = false;
				bool leftEnabled = false;
				// Right appends to the target's children and needs room in the target; Top and
				// Bottom insert a sibling and need room in the parent; Left puts the new or
				// dragged node in the target's place with the target as its child.
				bool rightEnabled = m_dragTargetNode.AcceptsChildren( 1 );

				if ( m_dragTargetNode.Parent == null ) //如果节点没有父结点
				{
					leftEnabled = bottomEnabled = topEnabled = false;
				}
				else //如果节点有父节点
				{
					topEnabled = bottomEnabled = m_dragTargetNode.Parent.AcceptsChildren( 1 );
				}

				if ( m_draggedNode != null )
				{
					// A Shift move onto its own descendant would detach the branch, so every side
					// is disabled; a Control copy is still allowed there because a clone is
					// inserted.
					if ( m_dragBranch != 0 ) //如果拖拽分支
					{
						if ( m_draggedNode.IsSubNode( m_dragTargetNode ) && m_dragBranch == 2 ) //如果被拖拽目标结点是被拖结点的子结点
						{
							rightEnabled = topEnabled = bottomEnabled = leftEnabled = false;
						}
						else //不是子结点
						{
							// In a branch drag, wrapping is offered only when the dragged node has
							// no children of its own and accepts one.
							if ( m_draggedNode.Children.Count == 0 && m_draggedNode.AcceptsChildren( 1 ) && m_dragTargetNode.Parent != null ) //如果节点有个可添加节点的空间
							{
								leftEnabled = true;
							}
							if ( !m_dragTargetNode.AcceptsChildren( 1 ) )
							{
								rightEnabled = false;
							}
						}
					}
					else //没有拖拽分支
					{
						// A plain drag onto itself, or of a node that cannot be removed, offers no
						// side at all.
						if ( m_dragTargetNode == m_draggedNode || !m_draggedNode.CanRemoveFromTree() ) //如果目标结点是被拖结点 或 节点不可被删除
						{
							rightEnabled = topEnabled = bottomEnabled = leftEnabled = false;
						}
						else
						{
							if ( m_draggedNode.AcceptsChildren( 1 ) && m_dragTargetNode.Parent != null ) //如果节点有个可添加节点的空间
							{
								leftEnabled = true;
							}
							if ( !m_dragTargetNode.AcceptsChildren( 1 ) )
							{
								rightEnabled = false;
							}
						}
					}
				}
				else if ( m_dragSourceNodeConfig != null )
				{
					// A node type dragged in from the list may wrap a target that has a parent, and
					// only if its style allows at least one child.
					leftEnabled = m_dragSourceNodeConfig.Style.m_maxChildrenCount > 0 && m_dragTargetNode.Parent != null ;
				}

				// Reset on every paint, so the mode stays None unless the pointer is inside an
				// enabled zone right now.
				m_dragAttachMode = NodeAttachMode.None;

				// One array serves all four arrows, since each is filled before the next
				// overwrites it.
				PointF[] arrow = new PointF[3];

				// Top is tested first and later sides claim the mode only while it is still None.
				// Overlaps (top with bottom under 40 high, left with right under 40 wide) are won
				// in the order Top, Bottom, Left, Right.
				if ( topEnabled )
				{
					arrow[0] = new PointF( targetCenterX - arrowSize , topRect.Bottom - 6.0f );
					arrow[1] = new PointF( targetCenterX , topRect.Top + 6.0f );
					arrow[2] = new PointF( targetCenterX + arrowSize , topRect.Bottom - 6.0f );

					// The arrow under the pointer is drawn white, the others black.
					if ( topRect.Contains( graphMousePosition ) )
					{
						m_dragAttachMode = NodeAttachMode.Top;

						e.Graphics.FillPolygon( Brushes.White , arrow );
					}
					else
					{
						e.Graphics.FillPolygon( Brushes.Black , arrow );
					}
				}

				if ( bottomEnabled )
				{
					arrow[0] = new PointF( targetCenterX - arrowSize , bottomRect.Top + 6.0f );
					arrow[1] = new PointF( targetCenterX + arrowSize , bottomRect.Top + 6.0f );
					arrow[2] = new PointF( targetCenterX , bottomRect.Bottom - 6.0f );

					if ( m_dragAttachMode == NodeAttachMode.None && bottomRect.Contains( graphMousePosition ) )
					{
						m_dragAttachMode = NodeAttachMode.Bottom;

						e.Graphics.FillPolygon( Brushes.White , arrow );
					}
					else
					{
						e.Graphics.FillPolygon( Brushes.Black , arrow );
					}
				}

				if ( leftEnabled )
				{
					arrow[0] = new PointF( leftRect.Right - 6.0f , leftRect.Top + 6.0f );
					arrow[1] = new PointF( leftRect.Right - 6.0f , leftRect.Bottom - 6.0f );
					arrow[2] = new PointF( leftRect.Left + 6.0f , leftRect.Top + leftRect.Height * 0.5f );

					if ( m_dragAttachMode == NodeAttachMode.None && leftRect.Contains( graphMousePosition ) )
					{
						m_dragAttachMode = NodeAttachMode.Left;

						e.Graphics.FillPolygon( Brushes.White , arrow );
					}
					else
					{
						e.Graphics.FillPolygon( Brushes.Black , arrow );
					}
				}

				if ( rightEnabled )
				{
					arrow[0] = new PointF( rightRect.Left + 6.0f , rightRect.Top + 6.0f );
					arrow[1] = new PointF( rightRect.Right - 6.0f , rightRect.Top + rightRect.Height * 0.5f );
					arrow[2] = new PointF( rightRect.Left + 6.0f , rightRect.Bottom - 6.0f );

					if ( m_dragAttachMode == NodeAttachMode.None && rightRect.Contains( graphMousePosition ) )
					{
						m_dragAttachMode = NodeAttachMode.Right;

						e.Graphics.FillPolygon( Brushes.White , arrow );
					}
					else
					{
						e.Graphics.FillPolygon( Brushes.Black , arrow );
					}
				}
			}

			if ( m_movedNodeGraph != null )
			{
				// The preview is re-laid out on every paint and drawn at half the main scale.
				m_movedNodeGraph.UpdateLayout( e.Graphics );

				// Puts the preview root's left edge at the pointer, centred vertically. Example:
				// main offset (100,50), scale 1, pointer (30,40), preview root 60 high at scale
				// 0.5 gives offset (130, 90 − 15) = (130,75).
				m_movedNodeGraph.Offset = new PointF( 
						m_layerOutManager.Offset.X + graphMousePosition.X * m_layerOutManager.Scale ,
						m_layerOutManager.Offset.Y + graphMousePosition.Y * m_layerOutManager.Scale - m_movedNodeGraph.RootNode.LayerOutBox.Height * 0.5f * m_movedNodeGraph.Scale );

				m_movedNodeGraph.DrawGraph( e.Graphics , graphMousePosition );
			}
		}
		//当从树形菜单托拽时
		private void BehaviorTreeView_DragEnter( object sender , DragEventArgs e )
		{
			// Only TreeNode payloads are taken. The Tag is read with as, so a node without a
			// config gives null and a later drop inserts nothing.
			TreeNode dragingNode = (TreeNode)e.Data.GetData( "System.Windows.Forms.TreeNode" );

			if ( dragingNode != null )
			{
				m_dragSourceNodeConfig = dragingNode.Tag as BehaviorTreeNodeConfig;
				e.Effect = DragDropEffects.Move;
			}
			else
			{
				m_dragSourceNodeConfig = null;
			}
		}
		//当拖中状态时
		private void BehaviorTreeView_DragOver( object sender , DragEventArgs e )
		{
			// DragEventArgs gives screen coordinates, so they are turned into client coordinates
			// before the node hit test.
			Point clientPoint = PointToClient( new Point( e.X , e.Y ) );

			NodeViewData node = m_rootNode.GetNodeByPoint( new PointF( clientPoint.X , clientPoint.Y ) );

			SetDragTargetNode( node );

			if ( node != null )
			{
				Invalidate();
			}

			// Reset on every DragOver, so the drop is refused unless the test below passes again.
			e.Effect = DragDropEffects.None;

			// A drop is offered only while the left mouse button is held over a node. The button is
			// read from Control.MouseButtons, since Mono leaves KeyState at 0.
			if ( m_dragTargetNode != null && ( MouseButtons & MouseButtons.Left ) != 0 ) //如果满足了最低配置
			{
				m_dragTargetNode.IsSelected = true;
				e.Effect = DragDropEffects.Move;
			}

			// Stored so the next paint tests the arrows against the drag pointer.
			m_lastMousePosition = new PointF( clientPoint.X , clientPoint.Y );
		}
		//当拖放状态时
		private void BehaviorTreeView_DragDrop( object sender , DragEventArgs e )
		{
			// Focus moves here so later key events, such as Delete, reach this view.
			Focus();

			if ( m_dragTargetNode != null && m_dragSourceNodeConfig != null ) //如果节点都放下吧
			{
				// Copied locally because the target is cleared at the end of the handler.
				NodeViewData target = m_dragTargetNode;
				BehaviorTreeNodeConfig config = m_dragSourceNodeConfig;

				if ( config != null )
				{
					NodeViewData node = null;

					switch ( m_dragAttachMode )
					{
					// The new node takes the target's slot and adopts the target. Example: parent
					// [A,T,B] with T at 1: insert N at 1 gives [A,N,T,B], removing T gives
					// [A,N,B], and N's children become [T].
					case NodeAttachMode.Left: //左
						{
							if ( target.Parent != null )
							{
								node = new NodeViewData( config );
								int targetIndexOfParent = target.IndexOfParent();

								target.Parent.InsertChild( node , targetIndexOfParent ); //插入
								target.Parent.RemoveChild( target ); //删除
								node.InsertChild( target , 0 ); //插入
							}
						}; break;
					// The new node is added as a child of the target.
					case NodeAttachMode.Right: //右
						{
							node = new NodeViewData( config );
							target.InsertChild( node , -1 );
						}; break;
					// A negative index stands for a target without a parent, and then nothing is
					// inserted.
					case NodeAttachMode.Top: //上
						{
							int targetIndexOfParent = target.IndexOfParent();
							if ( targetIndexOfParent >= 0 )
							{
								node = new NodeViewData( config );
								target.Parent.InsertChild( node , targetIndexOfParent );
							}
						}; break;
					// Example: [A,T,B] with T at 1 inserts N at 2, giving [A,T,N,B].
					case NodeAttachMode.Bottom: //下
						{
							int targetIndexOfParent = target.IndexOfParent();
							if ( targetIndexOfParent >= 0 )
							{
								node = new NodeViewData( config );
								target.Parent.InsertChild( node , targetIndexOfParent + 1 );
							}
						}; break;
					}

					// node stays null when the mode was None or the insert was skipped, and then
					// the tree is left as it was. The new node has no children, so wiring it alone
					// is enough.
					if ( node != null )
					{
						//把布局改写为false,以便下次加载该界面时重布局
						m_layerOutManager.MarkLayoutChanged();

						InitNodeEvent( node );

						Invalidate();

						// The target is expanded so the new node is visible.
						m_dragTargetNode.IsCollapsed = false;
					}
				}
			}

			m_dragSourceNodeConfig = null;

			SetDragTargetNode( null );
		}
		//把计划树节点显示到最中间
		internal void CenterNode( NodeViewData node )
		{
			// Places the node's box 20 px from the left and centres it vertically. Example: client
			// 400 high, box at (0,−50) 100 high, scale 2: height 200, rootOffset (20,100),
			// nodeOffset (0,−100), Offset (20,200), so the box spans 100 to 300 on screen.
			RectangleF boundingBox = node.BoundingBox;
			float height = ( boundingBox.Height <= 0 ? 0 : boundingBox.Height ) * m_layerOutManager.Scale;
			//源坐标
			PointF rootOffset = new PointF( 20 , ClientSize.Height * 0.5f - height * 0.5f );
			//目标坐标
			PointF nodeOffset = new PointF( boundingBox.Location.X * m_layerOutManager.Scale , boundingBox.Location.Y * m_layerOutManager.Scale );

			m_layerOutManager.Offset = new PointF( rootOffset.X - nodeOffset.X , rootOffset.Y - nodeOffset.Y );

			Invalidate();
		}
		//当鼠标在客户区移动时
		protected override void OnMouseMove( MouseEventArgs e )
		{
			if ( m_lostFocus == true )
			{
				m_lostFocus = false;
				m_lastMousePosition = e.Location;

				base.OnMouseMove( e );
				return;
			}

			// The drop target is cleared on every move and set again only while a node is being
			// dragged over another node.
			NodeViewData node = m_rootNode.GetNodeByPoint( e.Location );

			SetDragTargetNode( null );
			SetPickingNode( node );

			// The hand cursor over empty space shows that dragging there pans the view.
			if ( node != null || m_draggedNode != null )
			{
				Cursor = Cursors.Arrow;

			}
			else
			{
				Cursor = Cursors.Hand;
			}

			if ( node != null && m_draggedNode != null )
			{
				SetDragTargetNode( node );
			}

			// A left-button move starts a node drag when the press began over a node; otherwise it
			// pans the view.
			if ( e.Button == MouseButtons.Left && m_lastMousePosition != e.Location )
			{
				if ( m_draggedNode == null && node != null )
				{
					SetDraggedNode( node );

					// The modifier is read only once, when the drag starts; pressing keys
					// afterwards does not change the mode.
					if ( m_keyControlIsDown )
					{
						m_dragBranch = 1;
					}
					else if ( m_keyShiftIsDown )
					{
						m_dragBranch = 2;
					}
					else
					{
						m_dragBranch = 0;
					}

					// The preview is a clone, so the original stays in the main tree until the
					// release decides what happens.
					m_movedNodeGraph = new NodeLayoutManager( m_dragBranch != 0 ? m_draggedNode.CloneBranch() : m_draggedNode.Clone() , m_edgePen );
					m_movedNodeGraph.Scale = 0.5f * m_layerOutManager.Scale;

					m_wasDragged = true;
				}

				// Panning shifts the offset by the pointer delta. Example: last (100,100), now
				// (110,95) gives Offset + (10,−5).
				if ( m_draggedNode == null )
				{
					m_wasDragged = true;
					m_layerOutManager.Offset = new PointF( m_layerOutManager.Offset.X - ( m_lastMousePosition.X - e.X ) , m_layerOutManager.Offset.Y - ( m_lastMousePosition.Y - e.Y ) );
				}

				Invalidate();
			}

			m_lastMousePosition = e.Location;

			base.OnMouseMove( e );
		}
		//当鼠标滚动时,进行缩放
		protected override void OnMouseWheel( MouseEventArgs e )
		{
			// One standard wheel notch (Delta 120) changes the scale by 0.12. A step that would
			// leave [0.5, 4] is dropped instead of clamped: 0.55 − 0.12 = 0.43, so the scale stays
			// at 0.55.
			float scale = m_layerOutManager.Scale + 0.001f * e.Delta;

			if ( scale < 0.5f || scale > 4 )
			{
				return;
			}

			m_layerOutManager.Scale = scale;

			Invalidate();
		}
		//当鼠标释放时
		protected override void OnMouseUp( MouseEventArgs e )
		{
			// Without a left release over a target, only the drag state below is cleared and the
			// tree is left as it was.
			if ( e.Button == MouseButtons.Left && m_draggedNode != null && m_dragTargetNode != null ) //如果拖动过节点
			{
				NodeViewData draggedNode = m_draggedNode;

				if ( m_dragBranch == 1 ) //拖拽分支
				{
					// Control-drag inserts a clone, so the original branch stays where it was. The
					// copy is wired like any new node.
					draggedNode = draggedNode.CloneBranch();
					InitTreeEvent( draggedNode );
				}
				else if ( m_dragBranch == 2 ) //连接分支
				{
					// Moving a branch under one of its own descendants would cut it out of the
					// tree, so that drop is cancelled.
					if ( draggedNode.IsSubNode( m_dragTargetNode ) ) //如果被拖结点是目标结点的父结点
					{
						m_dragAttachMode = NodeAttachMode.None;
					}
				}
				else
				{
					// A plain drop onto the dragged node itself is cancelled.
					if ( m_dragTargetNode == draggedNode ) //普通拖拽如果拖拽到自己身上
					{
						m_dragAttachMode = NodeAttachMode.None;
					}
				}

				//  在目标结点的哪个方向
				switch ( m_dragAttachMode )
				{
				case NodeAttachMode.Left: //左
					{
						// For a branch drag, the node or its copy is detached from its parent,
						// takes the target's slot, and adopts the target as its first child.
						if ( m_dragBranch != 0 )
						{
							if ( m_dragTargetNode.Parent != null && draggedNode.AcceptsChildren( 1 ) )
							{
								int nodeIndexOfParent = m_dragTargetNode.IndexOfParent();

								if ( draggedNode.Parent != null )
								{
									draggedNode.Parent.RemoveChild( draggedNode );
								}

								m_dragTargetNode.Parent.InsertChild( draggedNode , nodeIndexOfParent );
								m_dragTargetNode.Parent.RemoveChild( m_dragTargetNode );
								draggedNode.InsertChild( m_dragTargetNode , 0 );
							}
						}
						else
						{
							// A plain drag relinks only after RemoveFromTree succeeds; the index
							// is read after that removal, so it is the target's current slot.
							if ( m_dragTargetNode.Parent != null && draggedNode.RemoveFromTree( null ) )
							{
								int nodeIndexOfParent = m_dragTargetNode.IndexOfParent();

								m_dragTargetNode.Parent.InsertChild( draggedNode , nodeIndexOfParent );
								m_dragTargetNode.Parent.RemoveChild( m_dragTargetNode );
								draggedNode.InsertChild( m_dragTargetNode , 0 );
							}
						}
					}; break;
				case NodeAttachMode.Right: //右
					{
						// Skipped when the node is already a child of the target.
						if ( draggedNode.Parent != m_dragTargetNode )
						{
							if ( m_dragBranch != 0 )
							{
								if ( draggedNode.Parent != null )
								{
									draggedNode.Parent.RemoveChild( draggedNode );
								}

								m_dragTargetNode.InsertChild( draggedNode , -1 );
							}
							else if ( draggedNode.RemoveFromTree( null ) )
							{
								m_dragTargetNode.InsertChild( draggedNode , -1 );
							}
						}
					}; break;
				case NodeAttachMode.Top: //上
					{
						int nodeIndexOfParent = m_dragTargetNode.IndexOfParent();
						if ( nodeIndexOfParent >= 0 )
						{
							// The index is read again after the removal because taking out an
							// earlier sibling shifts the target. Example: [D,A,T] with D dropped
							// on T's top: remove D gives [A,T], T is at 1, result [A,D,T].
							if ( m_dragTargetNode.Parent == draggedNode.Parent || m_dragBranch != 0 )
							{
								if ( draggedNode.Parent != null )
								{
									draggedNode.Parent.RemoveChild( draggedNode );
								}

								m_dragTargetNode.Parent.InsertChild( draggedNode , m_dragTargetNode.IndexOfParent() );
							}
							else if ( draggedNode.RemoveFromTree( null ) )
							{
								m_dragTargetNode.Parent.InsertChild( draggedNode , m_dragTargetNode.IndexOfParent() );
							}
						}
					}; break;
				case NodeAttachMode.Bottom: //下
					{
						int nodeIndexOfParent = m_dragTargetNode.IndexOfParent();
						if ( nodeIndexOfParent >= 0 )
						{
							if ( m_dragTargetNode.Parent == draggedNode.Parent || m_dragBranch != 0 )
							{
								if ( draggedNode.Parent != null )
								{
									draggedNode.Parent.RemoveChild( draggedNode );
								}

								// Example: [D,A,T] with D dropped on T's bottom: remove D gives
								// [A,T], T is at 1, insert at 2 gives [A,T,D].
								m_dragTargetNode.Parent.InsertChild( draggedNode , m_dragTargetNode.IndexOfParent() + 1 );
							}
							else if ( draggedNode.RemoveFromTree( null ) )
							{
								m_dragTargetNode.Parent.InsertChild( draggedNode , m_dragTargetNode.IndexOfParent() + 1 );
							}
						}
					}; break;
				}

				//把布局改写为false,以便下次加载该界面时重布局
				m_layerOutManager.MarkLayoutChanged();

				m_dragTargetNode.IsCollapsed = false;

				Invalidate();
			}

			// Drag state and the preview are always dropped after any release.
			SetDraggedNode( null );
			SetDragTargetNode( null );

			m_movedNodeGraph = null;
		}
		//当鼠标按下时
		protected override void OnMouseDown( MouseEventArgs e )
		{
			// Each press starts a new click-or-drag decision at this position.
			m_wasDragged = false;
			m_lastMousePosition = new PointF( e.X , e.Y );

			// Taking focus lets Control, Shift, Space and Delete reach OnKeyDown.
			if ( !Focused )
			{
				Parent.Focus();
				Focus();
			}

			base.OnMouseDown( e );
		}
		//当鼠标点击视图(没有发生移动和滚动后)
		protected override void OnMouseClick( MouseEventArgs e )
		{
			if ( m_wasDragged == false && e.Button == MouseButtons.Left ) //如果节点没有被拖拽过& 鼠标左键
			{
				// Selects the hovered node, which may be null and so clears the selection when
				// clicking empty space.
				SetSelectedNode( m_pickingNode );

				if ( m_selectedNode != null ) //如果结点被选中
				{
					PointF mousePos = new PointF( e.X , e.Y );

					// The collapse box is in graph coordinates, so the click point is converted
					// first.
					mousePos = m_layerOutManager.ViewToGraph( mousePos );

					//收缩节点
					if ( m_selectedNode.GetCollaspedRect().Contains( mousePos ) )
					{
						m_selectedNode.IsCollapsed = !m_selectedNode.IsCollapsed;

						m_layerOutManager.MarkLayoutChanged();

						Invalidate();
					}
				}
			}

			base.OnMouseClick( e );
		}
		//当按下某按键时
		protected override void OnKeyDown( KeyEventArgs e )
		{
			switch ( e.KeyCode )
			{
			case Keys.ControlKey: //进入Control键
				{
					m_keyControlIsDown = true;
				}; break;
			case Keys.ShiftKey: //进入Shift键
				{
					m_keyShiftIsDown = true;
				}; break;
			case Keys.Space:
				{
					CenterNode( m_rootNode );
				}; break;
			case Keys.Delete:
				{
					//如果节点被删除了
					if ( DeleteNode( m_selectedNode , m_keyShiftIsDown ) )
					{
						//把布局改写为false,以便下次加载该界面时重布局
						m_layerOutManager.MarkLayoutChanged();

						Invalidate();
					}
				}; break;
			default:
				{
					// Only keys this view does not handle reach the base class.
					base.OnKeyDown( e );
				}; break;
			}
		}
		//当弹起某按键时
		protected override void OnKeyUp( KeyEventArgs e )
		{
			switch ( e.KeyCode )
			{
			case Keys.ControlKey: //松开Control键
				{
					m_keyControlIsDown = false;
				}; break;
			case Keys.ShiftKey: //松开Shift键
				{
					m_keyShiftIsDown = false;
				}; break;
			default:
				{
					base.OnKeyUp( e );
				}; break;
			}
		}

		//当拖拽树节点离开视图时
		private void BehaviorTreeView_DragLeave( object sender , EventArgs e )
		{
			// Clearing the config means a drag that leaves and comes back without a new DragEnter
			// inserts nothing.
			m_dragSourceNodeConfig = null;
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// AllowDrop enables the four drag handlers wired below, and DoubleBuffered keeps the
		/// per-move repaints from flickering.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			toolTip = new ToolTip( components );
			SuspendLayout();

			AllowDrop = true;
			AutoScaleDimensions = new SizeF( 6f , 12f );
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.White;
			BackgroundImageLayout = ImageLayout.None;
			Cursor = Cursors.Hand;
			DoubleBuffered = true;
			Name = "BehaviorTreeView";
			Size = new Size( 662 , 416 );
			DragDrop += new DragEventHandler( BehaviorTreeView_DragDrop );
			DragEnter += new DragEventHandler( BehaviorTreeView_DragEnter );
			DragOver += new DragEventHandler( BehaviorTreeView_DragOver );
			DragLeave += new EventHandler( BehaviorTreeView_DragLeave );

			ResumeLayout( false );
		}

		/// <summary>
		/// Side of the drop target where a node attaches; None leaves the tree unchanged.
		/// </summary>
		enum NodeAttachMode
		{
			None,
			Left,
			Right,
			Top,
			Bottom,
			Event,
		}
	}
}
