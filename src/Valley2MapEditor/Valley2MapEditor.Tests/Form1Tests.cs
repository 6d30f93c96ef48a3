/*
 * Exercises the map editor window through its own controls. Each test gets a fresh, shown Form1
 * and drives it by setting boxes, clicking buttons and calling protected mouse, paint and draw
 * handlers via reflection. It then checks MapGrid, the size fields, the text box, the clipboard or
 * the rendered pixels. Mouse positions come from TileSize and TileSpacing, and MapGrid is read
 * row-major using CurrentWidth. Shift is faked by writing Mono's keyboard table and cleared in
 * Dispose; parallel runs are off because tests share the clipboard and that static table.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace MapEditor.Tests
{
	// Drives Form1 as Main creates it; needs an X display (Xvfb) under Mono.
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance per test, so each test starts from a newly constructed
		/// form with its default 75 by 75 blank map.
		/// </summary>
		private Form1 form = new Form1();

		public Form1Tests()
		{
			form.Show();
		}

		/// <summary>
		/// Runs after every test; releasing Shift first keeps a shift-drag test from leaving the
		/// key held for the next one.
		/// </summary>
		public void Dispose()
		{
			Shift( false );
			form.Dispose();
		}

		private T Find< T >( string name ) where T : Control
		{
			// Searches nested controls too and takes the first match; a missing name throws
			// instead of returning null.
			return ( T )form.Controls.Find( name, true )[ 0 ];
		}

		private void Press( string button )
		{
			Find< Button >( button ).PerformClick();
		}

		private void Raise( Control control, string handler, EventArgs e )
		{
			// Finds the protected On... method on the control's runtime type and calls it
			// directly, so the control's own handling runs without a real window event.
			control.GetType().GetMethod( handler, BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( control, new object[] { e } );
		}

		// Raises a mouse event on the map at the middle of tile ( Col, Row ).
		private void Mouse( string handler, MouseButtons button, int Col, int Row )
		{
			// The tile centre is one border pixel, Col whole pitches, then half a tile; with
			// TileSize 20 and a pitch of 21, column 4 maps to x = 1 + 84 + 10 = 95.
			int Pitch = form.TileSize + Form1.TileSpacing;
			Raise( Find< Panel >( "pnlContent" ), handler, new MouseEventArgs( button, 1, 1 + Col * Pitch + form.TileSize / 2, 1 + Row * Pitch + form.TileSize / 2, 0 ) );
		}

		private void Click( MouseButtons button, int Col, int Row )
		{
			Mouse( "OnMouseDown", button, Col, Row );
			Mouse( "OnMouseUp", button, Col, Row );
		}

		private void Select( char c )
		{
			ListBox list = Find< ListBox >( "lstMapTileTypes" );
			// Picks the first list entry with that character; throws if none has it.
			list.SelectedItem = list.Items.Cast< MapData >().First( Data => Data.Char == c );
		}

		private char At( int Col, int Row )
		{
			// Row-major index: on the 75-wide default map, ( 10, 10 ) is 10 * 75 + 10 = 760.
			return form.MapGrid[ Row * form.CurrentWidth + Col ].Char;
		}

		private string Map()
		{
			return new string( form.MapGrid.Select( Data => Data.Char ).ToArray() );
		}

		private int Count( char c )
		{
			return form.MapGrid.Count( Data => Data.Char == c );
		}

		// Mono keeps the keyboard state that Control.ModifierKeys reads in its X11 driver.
		private static void Shift( bool down )
		{
			Type keyboardType = typeof( Form ).Assembly.GetType( "System.Windows.Forms.X11Keyboard" );
			object keyboard = typeof( Form ).Assembly.GetType( "System.Windows.Forms.XplatUIX11" ).GetField( "Keyboard", BindingFlags.Static | BindingFlags.NonPublic ).GetValue( null );
			byte[] keys = ( byte[] )keyboardType.GetField( "key_state_table", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( keyboard );
			// Setting the high bit marks Shift as held at the ShiftKey slot, and zero releases it.
			keys[ ( int )Keys.ShiftKey ] = ( byte )( down ? 0x80 : 0 );
		}

		[Fact]
		public void StartShowsTileTypesAndBlankMap()
		{
			Assert.Equal( "Valley 2 Map Slice Editor", form.Text );
			ListBox list = Find< ListBox >( "lstMapTileTypes" );
			Assert.Equal( 43, list.Items.Count );
			Assert.Equal( 0, list.SelectedIndex );
			Assert.Equal( 75, form.CurrentWidth );
			Assert.Equal( 75, form.CurrentHeight );
			Assert.Equal( 75 * 75, Count( '.' ) );
			Assert.Equal( 75 * 75, form.MapGrid.Count );
		}

		[Fact]
		public void BlankDefaultSizeResetsBoxesAndClearsMap()
		{
			Find< NumericUpDown >( "numWidth" ).Value = 10;
			Find< NumericUpDown >( "numHeight" ).Value = 5;
			// A painted tile and edited boxes show that Create Map ignores both, restoring 75 by
			// 75 and clearing to '.'.
			Click( MouseButtons.Left, 2, 2 );
			Press( "btnCreateMap" );
			Assert.Equal( 75m, Find< NumericUpDown >( "numWidth" ).Value );
			Assert.Equal( 75m, Find< NumericUpDown >( "numHeight" ).Value );
			Assert.Equal( 75, form.CurrentWidth );
			Assert.Equal( 75, form.CurrentHeight );
			Assert.Equal( 75 * 75, Count( '.' ) );
		}

		[Fact]
		public void BlankSpecifiedSizeUsesTheBoxes()
		{
			Click( MouseButtons.Left, 2, 2 );
			Find< NumericUpDown >( "numWidth" ).Value = 7;
			Find< NumericUpDown >( "numHeight" ).Value = 4;
			Press( "btnCreateBlankMapSpecifiedSize" );
			Assert.Equal( 7, form.CurrentWidth );
			Assert.Equal( 4, form.CurrentHeight );
			Assert.Equal( 28, form.MapGrid.Count );
			Assert.Equal( 28, Count( '.' ) );
		}

		[Fact]
		public void ClickPaintsTheBrushSquare()
		{
			Select( 'F' );
			Click( MouseButtons.Left, 10, 10 );
			Assert.Equal( 'F', At( 10, 10 ) );
			Assert.Equal( 1, Count( 'F' ) );
			// Size 2 paints a 3 by 3 square around the click, 19 to 21, adding 9; size 3 paints 5
			// by 5, 38 to 42, adding 25.
			Find< RadioButton >( "rbSize2" ).Checked = true;
			Click( MouseButtons.Left, 20, 20 );
			Assert.Equal( 'F', At( 19, 19 ) );
			Assert.Equal( 'F', At( 21, 21 ) );
			Assert.Equal( 1 + 9, Count( 'F' ) );
			Find< RadioButton >( "rbSize3" ).Checked = true;
			Click( MouseButtons.Left, 40, 40 );
			Assert.Equal( 'F', At( 38, 38 ) );
			Assert.Equal( 'F', At( 42, 42 ) );
			Assert.Equal( 1 + 9 + 25, Count( 'F' ) );
		}

		[Fact]
		public void FastDragIsJoinedTileByTile()
		{
			Select( 'W' );
			Mouse( "OnMouseDown", MouseButtons.Left, 2, 5 );
			// One move jumps ten tiles, yet all 11 tiles from column 2 to 12 must be painted, so
			// the form fills the tiles between successive positions.
			Mouse( "OnMouseMove", MouseButtons.Left, 12, 5 );
			Mouse( "OnMouseUp", MouseButtons.Left, 12, 5 );
			for ( int Col = 2; Col <= 12; ++Col )
				Assert.Equal( 'W', At( Col, 5 ) );
			Assert.Equal( 11, Count( 'W' ) );
		}

		[Fact]
		public void FloodFillStopsAtOtherTypesAndTheEdge()
		{
			Find< NumericUpDown >( "numWidth" ).Value = 5;
			Find< NumericUpDown >( "numHeight" ).Value = 3;
			Press( "btnCreateBlankMapSpecifiedSize" );
			Select( 'W' );
			// A W column at x 2 splits the 5 by 3 map into two blank regions, each two columns
			// wide.
			for ( int Row = 0; Row < 3; ++Row )
				Click( MouseButtons.Left, 2, Row );
			Select( 'F' );
			Find< RadioButton >( "rbSize2" ).Checked = true;
			// The 3 by 3 brush at ( 1, 1 ) covers columns 0 to 2, but the expected map keeps
			// column 2 as W.
			Click( MouseButtons.Right, 1, 1 );
			Assert.Equal( "FFW..FFW..FFW..", Map() );
			Select( 'C' );
			Find< RadioButton >( "rbSizeFill" ).Checked = true;
			// Filling from ( 4, 2 ) turns the connected '.' cells, columns 3 and 4, into C,
			// bounded by the W column and the map edge.
			Click( MouseButtons.Left, 4, 2 );
			Assert.Equal( "FFWCCFFWCCFFWCC", Map() );
		}

		[Fact]
		public void ShiftDragStaysOnItsRowOrColumn()
		{
			Select( 'F' );
			Shift( true );
			Mouse( "OnMouseDown", MouseButtons.Left, 5, 5 );
			// Horizontal distance 10 beats vertical 2, so the stroke stays on row 5: columns 5 to
			// 15, 11 tiles.
			Mouse( "OnMouseMove", MouseButtons.Left, 15, 7 );
			Mouse( "OnMouseUp", MouseButtons.Left, 15, 7 );
			Assert.Equal( 11, Count( 'F' ) );
			Assert.Equal( 'F', At( 15, 5 ) );
			Select( 'W' );
			Mouse( "OnMouseDown", MouseButtons.Left, 30, 5 );
			// Shift is still held; here vertical distance 15 wins, so column 30 is painted for
			// rows 5 to 20, 16 tiles.
			Mouse( "OnMouseMove", MouseButtons.Left, 31, 20 );
			Mouse( "OnMouseUp", MouseButtons.Left, 31, 20 );
			Assert.Equal( 16, Count( 'W' ) );
			Assert.Equal( 'W', At( 30, 20 ) );
		}

		[Fact]
		public void MiddleClickSelectsTheTileType()
		{
			Select( 'W' );
			Click( MouseButtons.Left, 3, 3 );
			Select( 'F' );
			// Middle-click takes the type under the cursor and leaves that tile unchanged.
			Click( MouseButtons.Middle, 3, 3 );
			Assert.Equal( 'W', ( ( MapData )Find< ListBox >( "lstMapTileTypes" ).SelectedItem ).Char );
			Assert.Equal( 'W', At( 3, 3 ) );
		}

		[Fact]
		public void ExportTrimsToThePaintedRectangle()
		{
			Select( 'F' );
			Click( MouseButtons.Left, 3, 2 );
			Select( 'W' );
			Click( MouseButtons.Left, 5, 4 );
			Press( "btnExportData" );
			// F at ( 3, 2 ) and W at ( 5, 4 ) bound a 3 by 3 rectangle, so export keeps only those
			// rows and columns, each line ending in a newline.
			string Expected = "F.." + Environment.NewLine + "..." + Environment.NewLine + "..W" + Environment.NewLine;
			Assert.Equal( Expected, Find< TextBox >( "txtMapText" ).Text );
			Assert.Equal( Expected, Clipboard.GetText() );
		}

		[Fact]
		public void ImportReadsTheClipboard()
		{
			Clipboard.SetText( "WWW\nFCF\n@Q?\n" );
			Press( "btnImportData" );
			// Three lines give a 3 by 3 map; the expected grid reads Q as '.' while '@' and '?'
			// are kept.
			Assert.Equal( "WWWFCF@.?", Map() );
			Assert.Equal( 3, form.CurrentWidth );
			Assert.Equal( 3, form.CurrentHeight );
			Assert.Equal( 3m, Find< NumericUpDown >( "numWidth" ).Value );
			Assert.Equal( 3m, Find< NumericUpDown >( "numHeight" ).Value );
		}

		[Fact]
		public void ReloadBringsBackTheSavedMap()
		{
			Select( 'F' );
			Click( MouseButtons.Left, 1, 1 );
			// Reloading before any save must not lose the painted tile.
			Press( "btnReloadInternal" );
			Assert.Equal( 'F', At( 1, 1 ) );
			Press( "btnSaveInternal" );
			Press( "btnCreateMap" );
			Assert.Equal( '.', At( 1, 1 ) );
			Press( "btnReloadInternal" );
			Assert.Equal( 'F', At( 1, 1 ) );
			Assert.Equal( 75, form.CurrentWidth );
			Assert.Equal( 75, form.CurrentHeight );
		}

		[Fact]
		public void SizePerTileRescalesTheMap()
		{
			Find< NumericUpDown >( "numSizePerTile" ).Value = 20;
			// The minimum scroll size is 75 tiles at a pitch of 21 plus two border pixels: 2 + 75
			// * 21 = 1577.
			Assert.Equal( new Size( 2 + 75 * 21, 2 + 75 * 21 ), Find< Panel >( "pnlContent" ).AutoScrollMinSize );
			Select( 'F' );
			Click( MouseButtons.Left, 4, 3 );
			Assert.Equal( 'F', At( 4, 3 ) );
			Assert.Equal( 1, Count( 'F' ) );
		}

		[Fact]
		public void DisplayDrawsTileColoursAndCharacters()
		{
			Select( 'F' );
			Click( MouseButtons.Left, 0, 0 );
			Select( 'W' );
			Click( MouseButtons.Left, 1, 0 );
			using ( Bitmap Image = new Bitmap( 40, 20 ) )
			{
				using ( Graphics g = Graphics.FromImage( Image ) )
					Raise( Find< Panel >( "pnlContent" ), "OnPaint", new PaintEventArgs( g, new Rectangle( 0, 0, 40, 20 ) ) );
				// Pixel ( 0, 0 ) is border, ( 6, 6 ) lies inside the F tile, and ( 30, 6 ) lies
				// right of the W tile.
				Assert.Equal( Color.Silver.ToArgb(), Image.GetPixel( 0, 0 ).ToArgb() );
				Assert.Equal( Color.Red.ToArgb(), Image.GetPixel( 6, 6 ).ToArgb() );
				Assert.Equal( Color.Black.ToArgb(), Image.GetPixel( 30, 6 ).ToArgb() );
				// Samples x 13 to 23 and y 1 to 11, the second tile's square, which must hold both
				// the W colour and the white character.
				int[] Tile = Enumerable.Range( 13, 11 ).SelectMany( x => Enumerable.Range( 1, 11 ).Select( y => Image.GetPixel( x, y ).ToArgb() ) ).ToArray();
				Assert.Contains( Color.Blue.ToArgb(), Tile );
				Assert.Contains( Color.White.ToArgb(), Tile );
			}
			ListBox list = Find< ListBox >( "lstMapTileTypes" );
			using ( Bitmap Image = new Bitmap( 200, 20 ) )
			{
				using ( Graphics g = Graphics.FromImage( Image ) )
					Raise( list, "OnDrawItem", new DrawItemEventArgs( g, list.Font, new Rectangle( 0, 0, 200, 20 ), 3, DrawItemState.None ) );
				Assert.Equal( Color.Red.ToArgb(), Image.GetPixel( 5, 10 ).ToArgb() );
			}
		}
	}
}
