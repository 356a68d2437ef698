/*
 * Builds the single main window: a node type list on the left filled from NodeTypes.xml beside the
 * executable, the tree view filling the middle and a property panel on the right. List items carry
 * their config in Tag and start a move drag when dragged. The tree view reloads once the form
 * loads, and GetInstance creates the form on first use and then returns that same form.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BehaviorTreeTool
{
	/// <summary>
	/// 主窗口: 结点类型列表, 计划树视图, 属性面板
	/// </summary>
	public class MainForm : Form
	{
		static MainForm m_instance;

		TreeView m_nodeList;
		BehaviorTreeView m_behaviorTreeView;
		PropertyWnd m_propertyWnd;

		public static MainForm GetInstance()
		{
			if ( m_instance == null )
			{
				m_instance = new MainForm();
			}

			return m_instance;
		}

		MainForm()
		{
			Text = "BehaviorTreeTool";
			Size = new System.Drawing.Size( 1000 , 600 );

			m_behaviorTreeView = new BehaviorTreeView();
			m_behaviorTreeView.Dock = DockStyle.Fill;

			m_nodeList = new TreeView();
			m_nodeList.Dock = DockStyle.Left;
			m_nodeList.Width = 160;
			m_nodeList.ItemDrag += new ItemDragEventHandler( NodeList_ItemDrag );

			m_propertyWnd = new PropertyWnd();
			m_propertyWnd.Dock = DockStyle.Right;
			m_propertyWnd.Width = 220;

			// 从结点类型文件读取结点列表
			foreach ( BehaviorTreeNodeConfig config in BehaviorTreeNodeConfig.Load( Path.Combine( AppDomain.CurrentDomain.BaseDirectory , "NodeTypes.xml" ) ) )
			{
				TreeNode item = m_nodeList.Nodes.Add( config.Name );
				item.Tag = config;
			}

			// Docking works through the Controls collection from the last control added to the
			// first, so the Fill view, added first, gets only the space the side panels leave.
			Controls.Add( m_behaviorTreeView );
			Controls.Add( m_nodeList );
			Controls.Add( m_propertyWnd );
		}

		public PropertyWnd PropertyWnd
		{
			get
			{
				return m_propertyWnd;
			}
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			m_behaviorTreeView.ReloadContents();
		}

		//从结点列表拖出结点类型
		private void NodeList_ItemDrag( object sender , ItemDragEventArgs e )
		{
			// The TreeNode itself is the drag data, so a drop target can read the config from its
			// Tag.
			m_nodeList.DoDragDrop( e.Item , DragDropEffects.Move );
		}
	}
}
