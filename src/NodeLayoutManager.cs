/*
 * Lays out and draws a tree of NodeViewData in graph coordinates and maps them to the view through
 * Offset and Scale. UpdateLayout must run before DrawGraph, because drawing reads the BoundingBox
 * that layout gave each node, and LayoutChanged tells the caller a new layout is due. Drawing also
 * records each drawn node's ViewBox in view coordinates, which hit tests rely on, so they match
 * the last paint.
 */
using System.Drawing;

namespace BehaviorTreeTool
{
	/// <summary>
	/// 计划树的布局与绘制: 图坐标 p 绘制在视图的 Offset + p * Scale 处
	/// </summary>
	public class NodeLayoutManager
	{
		const float NodeHeight = 40;
		const float ArrowWidth = 20;
		const float LevelSpace = 30;
		const float SiblingSpace = 10;

		static Font m_font = new Font( FontFamily.GenericSansSerif , 9f );
		static StringFormat m_centerFormat = new StringFormat { Alignment = StringAlignment.Center , LineAlignment = StringAlignment.Center };

		NodeViewData m_rootNode;
		Pen m_edgePen;

		public NodeLayoutManager( NodeViewData root , Pen edgePen )
		{
			m_rootNode = root;
			m_edgePen = edgePen;
			Scale = 1;
			LayoutChanged = true;
		}

		public NodeViewData RootNode
		{
			get
			{
				return m_rootNode;
			}
		}
		public PointF Offset { get; set; }
		public float Scale { get; set; }
		public bool LayoutChanged { get; private set; }

		public void MarkLayoutChanged()
		{
			LayoutChanged = true;
		}
		/// <summary>
		/// 视图坐标转为图坐标
		/// </summary>
		public PointF ViewToGraph( PointF point )
		{
			// Inverse of the drawing transform: with Offset (20, 100) and Scale 2, the view point
			// (60, 140) maps to graph point (20, 20).
			return new PointF( ( point.X - Offset.X ) / Scale , ( point.Y - Offset.Y ) / Scale );
		}
		/// <summary>
		/// 重新布局: 子结点在父结点右边排成一列, 父结点居中于这一列
		/// </summary>
		public void UpdateLayout( Graphics graphics )
		{
			LayoutNode( graphics , m_rootNode , 0 , 0 );
			LayoutChanged = false;
		}

		RectangleF LayoutNode( Graphics graphics , NodeViewData node , float x , float y )
		{
			// The width fits the label plus two arrow widths and a margin, so a label measuring 50
			// gives 50 + 40 + 10 = 100.
			float width = graphics.MeasureString( node.Label , m_font ).Width + ArrowWidth * 2 + 10;
			float top = y;
			float right = x + width;

			if ( !node.IsCollapsed && node.Children.Count > 0 )
			{
				float childY = y;

				foreach ( NodeViewData child in node.Children )
				{
					RectangleF childBox = LayoutNode( graphics , child , x + width + LevelSpace , childY );
					// Each child's subtree box stacks below the previous one with SiblingSpace
					// between, so subtrees never overlap even when a child has its own column.
					childY = childBox.Bottom + SiblingSpace;

					if ( childBox.Right > right )
					{
						right = childBox.Right;
					}
				}

				// childY ends one SiblingSpace past the last subtree, so that space is taken back.
				// Two leaf children give 40 + 10 + 40 = 90, and the parent's top sits at y + (90 -
				// 40) / 2 = y + 25.
				float columnHeight = childY - SiblingSpace - y;
				top = y + ( columnHeight - NodeHeight ) * 0.5f;
				node.LayerOutBox = new RectangleF( x , y , right - x , columnHeight );
			}
			else
			{
				// A collapsed node keeps only its own box, and its hidden children keep boxes from
				// an earlier layout.
				node.LayerOutBox = new RectangleF( x , y , width , NodeHeight );
			}

			node.BoundingBox = new RectangleF( x , top , width , NodeHeight );

			return node.LayerOutBox;
		}
		/// <summary>
		/// 绘制整棵树, mouse 为图坐标中的鼠标位置. 绘制后 graphics 保持为图坐标
		/// </summary>
		public void DrawGraph( Graphics graphics , PointF mouse )
		{
			graphics.ResetTransform();
			graphics.TranslateTransform( Offset.X , Offset.Y );
			graphics.ScaleTransform( Scale , Scale );

			DrawNode( graphics , m_rootNode , mouse );
		}

		void DrawNode( Graphics graphics , NodeViewData node , PointF mouse )
		{
			RectangleF box = node.BoundingBox;

			if ( !node.IsCollapsed )
			{
				foreach ( NodeViewData child in node.Children )
				{
					RectangleF childBox = child.BoundingBox;
					// Each edge runs from the parent's right middle to the child's left middle.
					// The parent box is filled after its edges, so it covers their starting ends.
					graphics.DrawLine( m_edgePen , box.Right , box.Top + box.Height * 0.5f , childBox.Left , childBox.Top + childBox.Height * 0.5f );

					DrawNode( graphics , child , mouse );
				}
			}

			// A dragged node shows grey even when it is also selected.
			Brush fill = node.IsDragged ? Brushes.LightGray : node.IsSelected ? Brushes.LightSkyBlue : Brushes.LightYellow;
			graphics.FillRectangle( fill , box );
			graphics.DrawRectangle( Pens.Black , box.X , box.Y , box.Width , box.Height );
			graphics.DrawString( node.Label , m_font , Brushes.Black , box , m_centerFormat );

			if ( node.Children.Count > 0 )
			{
				// The collapse box is drawn on any node that has children, whether collapsed or
				// not. It turns orange under the mouse, which is why mouse must be in graph
				// coordinates.
				RectangleF collapsedRect = node.GetCollaspedRect();
				graphics.FillRectangle( collapsedRect.Contains( mouse ) ? Brushes.Orange : Brushes.White , collapsedRect );
				graphics.DrawRectangle( Pens.Black , collapsedRect.X , collapsedRect.Y , collapsedRect.Width , collapsedRect.Height );
				graphics.DrawString( node.IsCollapsed ? "+" : "-" , m_font , Brushes.Black , collapsedRect , m_centerFormat );
			}

			// 记录结点在视图中的框, 供 GetNodeByPoint 使用
			node.ViewBox = new RectangleF( Offset.X + box.X * Scale , Offset.Y + box.Y * Scale , box.Width * Scale , box.Height * Scale );
		}
	}
}
