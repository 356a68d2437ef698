/*
 * Drives the tree view by calling its protected event handlers through reflection, and repaints
 * into an offscreen bitmap after each step so node ViewBoxes are current for the next hit. Every
 * test shares one form, view and node list, so the constructor resets the tree, scale and modifier
 * keys before each test. The layout manager is read from a private field to check Scale, Offset
 * and LayoutChanged directly.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace BehaviorTreeTool.Tests
{
	/// <summary>
	/// Drives the main window's view as a user does: mouse, keys and drops from the node list.
	/// </summary>
	public class BehaviorTreeViewTests
	{
		static MainForm Form = StartForm();
		static BehaviorTreeView View = Form.Controls.OfType<BehaviorTreeView>().Single();
		static TreeView NodeList = Form.Controls.OfType<TreeView>().Single();

		static MainForm StartForm()
		{
			MainForm form = MainForm.GetInstance();
			form.Show();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// If the private field name does not match, GetField returns null and creating the test
		/// class throws.
		/// </summary>
		NodeLayoutManager Layout = (NodeLayoutManager)typeof( BehaviorTreeView ).GetField( "m_layerOutManager" , BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( View );
		NodeViewData Root = View.RootNode;

		public BehaviorTreeViewTests()
		{
			// Each test starts from the root alone, at scale 1, centred.
			foreach ( NodeViewData child in Root.Children.ToList() )
			{
				Root.RemoveChild( child );
			}
			Root.IsCollapsed = false;
			Layout.Scale = 1;
			// Releases any Shift or Control that a previous test left pressed.
			Key( Keys.ShiftKey , false );
			Key( Keys.ControlKey , false );
			View.ReloadContents();
			Paint();
		}

		static void Call( string method , object args )
		{
			// Looks up the protected Control handler by name and exact argument type, so
			// OnMouseMove gets a MouseEventArgs and OnDragOver a DragEventArgs, then invokes it on
			// the view.
			typeof( Control ).GetMethod( method , BindingFlags.NonPublic | BindingFlags.Instance , null , new[] { args.GetType() } , null ).Invoke( View , new[] { args } );
		}
		static void Paint()
		{
			using ( Bitmap bitmap = new Bitmap( View.Width , View.Height ) )
			using ( Graphics graphics = Graphics.FromImage( bitmap ) )
			{
				Call( "OnPaint" , new PaintEventArgs( graphics , View.ClientRectangle ) );
			}
		}
		static void Mouse( string method , PointF point , MouseButtons button = MouseButtons.Left , int delta = 0 )
		{
			Call( method , new MouseEventArgs( button , 1 , (int)point.X , (int)point.Y , delta ) );
			Paint();
		}
		static void Click( PointF point )
		{
			Mouse( "OnMouseMove" , point , MouseButtons.None );
			Mouse( "OnMouseDown" , point );
			Mouse( "OnMouseUp" , point );
			Mouse( "OnMouseClick" , point );
		}
		static void Drag( PointF from , PointF to )
		{
			Mouse( "OnMouseMove" , from , MouseButtons.None );
			Mouse( "OnMouseDown" , from );
			// A one pixel move after the press comes before the jump to the target, so a drag
			// begins at the source before the pointer reaches the drop point.
			Mouse( "OnMouseMove" , new PointF( from.X + 1 , from.Y ) );
			Mouse( "OnMouseMove" , to );
			Mouse( "OnMouseUp" , to );
		}
		static void Key( Keys key , bool down = true )
		{
			Call( down ? "OnKeyDown" : "OnKeyUp" , new KeyEventArgs( key ) );
		}
		static void DropFromList( string type , PointF to )
		{
			TreeNode item = Item( type );
			// Drag events carry screen coordinates, so the view point is converted first.
			Point screen = View.PointToScreen( Point.Round( to ) );
			DragEventArgs args = new DragEventArgs( new DataObject( item ) , 1 , screen.X , screen.Y , DragDropEffects.All , DragDropEffects.None );
			Call( "OnDragEnter" , args );
			Call( "OnDragOver" , args );
			Paint();
			Call( "OnDragDrop" , args );
			Paint();
		}

		// Points on a node as last drawn, in view coordinates: the attach strips and the middle.
		static PointF Middle( NodeViewData node ) { RectangleF box = node.ViewBox; return new PointF( box.X + box.Width * 0.5f , box.Y + box.Height * 0.5f ); }
		static PointF Top( NodeViewData node ) { return new PointF( Middle( node ).X , node.ViewBox.Top + 3 ); }
		static PointF Bottom( NodeViewData node ) { return new PointF( Middle( node ).X , node.ViewBox.Bottom - 3 ); }
		static PointF Left( NodeViewData node ) { return new PointF( node.ViewBox.Left + 3 , Middle( node ).Y ); }
		static PointF Right( NodeViewData node ) { return new PointF( node.ViewBox.Right - 3 , Middle( node ).Y ); }

		NodeViewData Add( NodeViewData parent , string type )
		{
			NodeViewData node = new NodeViewData( Config( type ) );
			parent.InsertChild( node , -1 );
			return node;
		}
		static BehaviorTreeNodeConfig Config( string type )
		{
			return (BehaviorTreeNodeConfig)Item( type ).Tag;
		}
		static TreeNode Item( string type )
		{
			return NodeList.Nodes.Cast<TreeNode>().Single( n => n.Text == type );
		}
		void Reload()
		{
			View.ReloadContents();
			Paint();
		}
		static string Shape( NodeViewData node )
		{
			// A branch prints as Label(child child ...), for example Sequence(Action Condition); a
			// leaf prints its label alone.
			return node.Label + ( node.Children.Count == 0 ? "" : "(" + string.Join( " " , node.Children.Select( Shape ) ) + ")" );
		}

		[Fact]
		public void StartShowsNodeListRootAtLeftMiddleAndPanel()
		{
			// The list order follows NodeTypes.xml, and Inverter takes a single child.
			Assert.Equal( new[] { "Sequence" , "Selector" , "Parallel" , "Inverter" , "Action" , "Condition" } , NodeList.Nodes.Cast<TreeNode>().Select( n => n.Text ) );
			Assert.Equal( 1 , Config( "Inverter" ).Style.m_maxChildrenCount );
			Assert.Equal( "根结点" , Root.Label );
			// After a reload the root sits 20 pixels from the left and is centred vertically to
			// within one pixel.
			Assert.Equal( 20 , Root.ViewBox.Left );
			Assert.Equal( View.ClientSize.Height * 0.5f , Middle( Root ).Y , 1 );
			Assert.Contains( Form.PropertyWnd , Form.Controls.Cast<Control>() );
		}

		[Fact]
		public void DropFromListInsertsByDirectionAndRefusesWhatTheRulesForbid()
		{
			DropFromList( "Sequence" , Right( Root ) );
			NodeViewData sequence = Root.Children[0];
			DropFromList( "Action" , Right( sequence ) );
			NodeViewData action = sequence.Children[0];
			DropFromList( "Condition" , Top( action ) );
			DropFromList( "Selector" , Bottom( action ) );
			DropFromList( "Inverter" , Left( sequence ) );
			// Right of a node adds a last child, top and bottom insert before and after that
			// sibling, and left puts the Inverter between the Sequence and the root.
			Assert.Equal( "根结点(Inverter(Sequence(Condition Action Selector)))" , Shape( Root ) );

			// A leaf can't wrap, nothing goes beside the root, a full Inverter takes no more.
			DropFromList( "Action" , Left( sequence ) );
			DropFromList( "Action" , Top( Root ) );
			DropFromList( "Action" , Right( Root.Children[0] ) );
			Assert.Equal( "根结点(Inverter(Sequence(Condition Action Selector)))" , Shape( Root ) );
		}

		[Fact]
		public void HoverHighlightsTheNodeUnderThePointerAndClearsOffIt()
		{
			NodeViewData action = Add( Root , "Action" );
			Reload();
			Mouse( "OnMouseMove" , Middle( action ) , MouseButtons.None );
			Assert.True( action.IsSelected );
			Mouse( "OnMouseMove" , new PointF( 2 , 2 ) , MouseButtons.None );
			Assert.False( action.IsSelected );
		}

		[Fact]
		public void ClickSelectsIntoThePanelAndEditingTheNameLaysOutAgain()
		{
			NodeViewData action = Add( Root , "Action" );
			Reload();
			float width = action.BoundingBox.Width;
			Click( Middle( action ) );
			Assert.Same( action.Props , Form.PropertyWnd.SelectedObject );

			// Setting through the type descriptor follows the path of a property grid edit. It
			// reaches Label and marks the layout changed, and the next paint widens the box.
			TypeDescriptor.GetProperties( action.Props )["Name"].SetValue( action.Props , "Walk to the nearest door" );
			Assert.True( Layout.LayoutChanged );
			Paint();
			Assert.Equal( "Walk to the nearest door" , action.Label );
			Assert.True( action.BoundingBox.Width > width );

			Click( new PointF( 2 , 2 ) );
			Assert.Null( Form.PropertyWnd.SelectedObject );
		}

		[Fact]
		public void CollapseBoxHidesChildrenFromDrawingAndHits()
		{
			NodeViewData sequence = Add( Root , "Sequence" );
			NodeViewData action = Add( sequence , "Action" );
			Reload();
			PointF actionMiddle = Middle( action );
			RectangleF box = sequence.GetCollaspedRect();
			PointF graphPoint = new PointF( box.X + box.Width * 0.5f , box.Y + box.Height * 0.5f );
			// The collapse box is in graph coordinates, so it is mapped to the view with Offset +
			// p * Scale before the click.
			Click( new PointF( Layout.Offset.X + graphPoint.X * Layout.Scale , Layout.Offset.Y + graphPoint.Y * Layout.Scale ) );
			Assert.True( sequence.IsCollapsed );
			// actionMiddle was taken before collapsing; once hidden, the child no longer answers
			// hit tests there.
			Assert.Null( Root.GetNodeByPoint( actionMiddle ) );
		}

		[Fact]
		public void DragMovesNodeAloneShiftMovesBranchControlCopies()
		{
			NodeViewData a = Add( Root , "Sequence" );
			NodeViewData b = Add( a , "Action" );
			NodeViewData c = Add( Root , "Selector" );
			Reload();

			// A plain drag moves a alone: its child b takes a's old place and a becomes c's last
			// child.
			Drag( Middle( a ) , Right( c ) );
			Assert.Equal( "根结点(Action Selector(Sequence))" , Shape( Root ) );

			Key( Keys.ShiftKey );
			// With Shift the whole Selector branch moves above b.
			Drag( Middle( c ) , Top( b ) );
			Assert.Equal( "根结点(Selector(Sequence) Action)" , Shape( Root ) );

			Key( Keys.ShiftKey , false );
			Key( Keys.ControlKey );
			// With Control a copy of the branch goes below b, and c stays where it was.
			Drag( Middle( c ) , Bottom( b ) );
			Assert.Equal( "根结点(Selector(Sequence) Action Selector(Sequence))" , Shape( Root ) );
			Assert.Same( c , Root.Children[0] );

			// The copy is wired to the view: renaming it lays the tree out again.
			Paint();
			Root.Children[2].Label = "Copy";
			Assert.True( Layout.LayoutChanged );
		}

		[Fact]
		public void DropOnTopOfALaterSiblingLandsJustAboveIt()
		{
			NodeViewData a = Add( Root , "Action" );
			Add( Root , "Condition" );
			NodeViewData c = Add( Root , "Selector" );
			Reload();
			// Taking a out shifts the later siblings up, yet a still lands directly above c; the
			// next drag puts Condition directly after c.
			Drag( Middle( a ) , Top( c ) );
			Assert.Equal( "根结点(Condition Action Selector)" , Shape( Root ) );
			Drag( Middle( Root.Children[0] ) , Bottom( c ) );
			Assert.Equal( "根结点(Action Selector Condition)" , Shape( Root ) );
		}

		[Fact]
		public void BranchCannotMoveIntoItselfNorNodeOntoItself()
		{
			NodeViewData a = Add( Root , "Sequence" );
			NodeViewData b = Add( a , "Sequence" );
			Reload();
			// Dropping a node onto itself, with or without Shift, and dropping a branch into its
			// own child both leave the tree unchanged.
			Drag( Middle( a ) , Right( a ) );
			Key( Keys.ShiftKey );
			Drag( Middle( a ) , Right( a ) );
			Drag( Middle( a ) , Right( b ) );
			Assert.Equal( "根结点(Sequence(Sequence))" , Shape( Root ) );
		}

		[Fact]
		public void PanZoomAndSpaceCentre()
		{
			NodeViewData action = Add( Root , "Action" );
			Reload();
			PointF before = Root.ViewBox.Location;
			// Dragging empty canvas pans the view: a 30 by 10 pixel drag moves the drawn root by
			// the same amount.
			Drag( new PointF( 2 , 2 ) , new PointF( 32 , 12 ) );
			Assert.Equal( new PointF( before.X + 30 , before.Y + 10 ) , Root.ViewBox.Location );

			Mouse( "OnMouseWheel" , new PointF( 2 , 2 ) , MouseButtons.None , 1200 );
			// A wheel delta of 1200 brings the scale to 2.2, and a further 2000 leaves it at 2.2,
			// so zoom stops at an upper limit.
			Assert.Equal( 2.2f , Layout.Scale , 3 );
			Mouse( "OnMouseWheel" , new PointF( 2 , 2 ) , MouseButtons.None , 2000 );
			Assert.Equal( 2.2f , Layout.Scale , 3 );

			// After a pan and a zoom, hit tests and ViewToGraph agree.
			PointF middle = Middle( action );
			Assert.Same( action , Root.GetNodeByPoint( middle ) );
			Assert.True( action.BoundingBox.Contains( Layout.ViewToGraph( middle ) ) );

			Key( Keys.Space );
			Paint();
			Assert.Equal( 20 , Root.ViewBox.Left , 3 );
		}

		[Fact]
		public void DeleteLeavesChildrenShiftDeleteTakesBranchRootStays()
		{
			NodeViewData a = Add( Root , "Sequence" );
			Add( a , "Action" );
			NodeViewData c = Add( Root , "Sequence" );
			Add( c , "Condition" );
			Reload();
			Click( Middle( a ) );
			// Delete removes a alone, moves its Action up into the root and clears the panel.
			// Shift with Delete then takes c together with its Condition, and Delete on the root
			// removes nothing.
			Key( Keys.Delete );
			Assert.Null( Form.PropertyWnd.SelectedObject );
			Click( Middle( c ) );
			Key( Keys.ShiftKey );
			Key( Keys.Delete );
			Click( Middle( Root ) );
			Key( Keys.Delete );
			Assert.Equal( "根结点(Action)" , Shape( Root ) );
		}

		[Fact]
		public void ReloadDrawsAndWiresTheLoadedTree()
		{
			NodeViewData a = Add( Root , "Sequence" );
			NodeViewData b = Add( a , "Action" );
			Add( a , "Condition" );
			Reload();
			Assert.Equal( View.ClientSize.Height * 0.5f , Middle( Root ).Y , 1 );
			Assert.Same( b , Root.GetNodeByPoint( Middle( b ) ) );
			b.Label = "Loaded";
			// Reload wires label events on the loaded nodes, so renaming one marks the layout
			// changed.
			Assert.True( Layout.LayoutChanged );
		}

		[Fact]
		public void NodeRules()
		{
			NodeViewData inverter = new NodeViewData( Config( "Inverter" ) );
			NodeViewData sequence = new NodeViewData( Config( "Sequence" ) );
			Assert.True( inverter.AcceptsChildren( 1 ) );
			Assert.False( inverter.AcceptsChildren( 2 ) );
			Assert.False( new NodeViewData( Config( "Action" ) ).AcceptsChildren( 1 ) );

			// A full parent can't take the two children of a node leaving it.
			inverter.InsertChild( sequence , -1 );
			NodeViewData action = new NodeViewData( Config( "Action" ) );
			sequence.InsertChild( action , -1 );
			sequence.InsertChild( new NodeViewData( Config( "Action" ) ) , -1 );
			// The Inverter's only slot is the one sequence frees, which cannot hold sequence's two
			// children. The refused removal leaves every link as it was.
			Assert.False( sequence.RemoveFromTree( null ) );
			Assert.Same( inverter , sequence.Parent );
			Assert.Equal( 2 , sequence.Children.Count );

			Assert.True( sequence.IsSubNode( sequence ) );
			Assert.True( inverter.IsSubNode( action ) );
			Assert.False( action.IsSubNode( sequence ) );
		}
	}
}
