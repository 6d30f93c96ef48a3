/*
 * A tile-map editor window that keeps the map as one flat, row-major list of MapData palette
 * entries, CurrentWidth cells per row. The grid is painted onto pnlContent, and mouse input edits
 * it through UpdateMapGrid: a left drag paints with the brush chosen by the radio buttons, Shift
 * locks the stroke to one row or column, a right click flood-fills, and a middle click picks up a
 * tile type. Export trims the map to the bounding box of tiles that are not Inaccessible and
 * copies one character per tile to the clipboard. Import pastes clipboard text and rebuilds the
 * grid with ReadFromMapText, and Save/Reload keep an untrimmed copy of the map in a string.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace MapEditor
{
	public class Form1 : System.Windows.Forms.Form
	{
		#region Public Data Members

		/// <summary>
		/// Gap in pixels between tiles, so one tile step on screen is TileSize + 1; with TileSize
		/// 11, column 3 starts at 1 + 3 * 12 = 37 px.
		/// </summary>
		public const int TileSpacing = 1;
		public int CurrentWidth;
		public int CurrentHeight;
		/// <summary>
		/// Row-major: the cell at (Col, Row) is at index Row * CurrentWidth + Col.
		/// </summary>
		public System.Collections.Generic.List< MapData > MapGrid;
		/// <summary>
		/// Filled in parallel with MapGrid during a flood fill: -1 marks an unreached cell, any
		/// other value is the fill step that reached it.
		/// </summary>
		public System.Collections.Generic.List< int > MapGridDistances;
		
		/// <summary>
		/// These entries are also placed in the palette by index, so import and the eyedropper
		/// return these same objects.
		/// </summary>
		public MapData[] Obstacles = new MapData[]	{	
														new MapData( 'F', "Floor", Color.Red ),
														new MapData( 'f', "Floor Angled With Stairs", Color.Maroon ),
														new MapData( 'G', "Floor With Health", Color.Red, Color.White ),
														new MapData( 'W', "Water Or Lava", Color.Blue, Color.White ),
														new MapData( 'H', "Ladder", Color.SteelBlue ),
														new MapData( 'h', "Ladder In Water", Color.Blue, Color.White ),
														new MapData( 'C', "Crate", Color.Pink, Color.Black ),
														new MapData( 'c', "Crate In Water", Color.Blue, Color.White ),
													};
		/// <summary>
		/// Used to fill blank maps, returned for unknown import characters, and treated as empty
		/// space when export trims the map.
		/// </summary>
		public MapData Inaccessible = new MapData( '.', "Inaccessible", Color.Black );

		#endregion

		#region Private Member Variables

		/// <summary>
		/// Read from numSizePerTile, which the designer limits to 1..64 with a default of 11.
		/// </summary>
		public int TileSize
		{
			get
			{
				return Convert.ToInt32( numSizePerTile.Value );
			}
		}
		private System.Drawing.Font paintFont = new Font( "Courier New", 12, FontStyle.Bold );
		/// <summary>
		/// Drag state: the left button is held, the stroke's row or column is locked, and
		/// LockedPoint holds the anchor cell, with (-1,-1) meaning no anchor.
		/// </summary>
		private bool IsPanelContentMouseDown = false;
		private bool LockedToX = false;
		private bool LockedToY = false;
		private Point LockedPoint = new Point( -1, -1 );
		/// <summary>
		/// Last pixel painted; MouseMove walks from here to the new pointer position one pixel at a
		/// time.
		/// </summary>
		private int lastDragX = 0;
		private int lastDragY = 0;
		/// <summary>
		/// Pixels moved since the anchor was set; the axis lock is chosen once either value passes
		/// 4.
		/// </summary>
		private int accumulatedDragX = 0;
		private int accumulatedDragY = 0;
		/// <summary>
		/// An empty value means Save Internal has not been used yet.
		/// </summary>
		private string InternalSavedMapText = "";

		#endregion
		
		#region Constructor and Destructor

		/// <summary>
		/// InitializeComponent must run before the controls are touched, and CreateNewBlankMap
		/// reads its size from the spinners, which the designer sets to 75.
		/// </summary>
		public Form1()
		{
			CurrentWidth = 75;
			CurrentHeight = 75;
			MapGrid = new System.Collections.Generic.List< MapData >();
			MapGridDistances = new System.Collections.Generic.List< int >();

			// Required for Windows Form Designer support
			InitializeComponent();
			this.SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
			

			// Owner drawing makes lstMapTileTypes_DrawItem render each row with a colour swatch.
			lstMapTileTypes.DrawMode = DrawMode.OwnerDrawFixed;
			lstMapTileTypes.Items.Clear();
			lstMapTileTypes.Items.AddRange( new MapData[]
			{
				new MapData( ',', "BG Wall", Color.White ),
				new MapData( '[', "Open Sky", Color.LightGreen ),
				Inaccessible,
				Obstacles[ 0 ],
				Obstacles[ 1 ],
				Obstacles[ 2 ],
				Obstacles[ 3 ],
				Obstacles[ 4 ],
				Obstacles[ 5 ],
				Obstacles[ 6 ],
				Obstacles[ 7 ],
				new MapData( '@', "Slice ConnectorHint", Color.Purple, Color.White ),
				new MapData( '!', "Enemy - Flying Small", Color.Yellow, Color.Black ),
				new MapData( '#', "Enemy - Flying Large", Color.Yellow, Color.Black ),
				new MapData( '$', "Enemy - Walking Small", Color.Yellow, Color.Black ),
				new MapData( '%', "Enemy - Walking Large", Color.Yellow, Color.Black ),
				new MapData( '(', "Enemy - Swimming Small", Color.Yellow, Color.Black ),
				new MapData( ')', "Enemy - Swimming Large", Color.Yellow, Color.Black ),
				new MapData( '~', "Enemy - Ceiling Clinger", Color.Yellow, Color.Black ),
				new MapData( 'j', "Enemy - Stationary Floor", Color.Yellow, Color.Black ),
				new MapData( 'k', "Enemy - Stationary Flying", Color.Yellow, Color.Black ),
				new MapData( 'L', "Enemy - Leaping/Crazy", Color.Yellow, Color.Black ),
				new MapData( 'T', "Enemy - Wall/Floor/Ceil Crawler", Color.Yellow, Color.Black ),
				new MapData( '?', "Treasure Medium-Rare", Color.LightSeaGreen, Color.Black ),
				new MapData( '^', "Spike Trap", Color.Cyan, Color.Black ),
				new MapData( '&', "Dangerfall", Color.Cyan, Color.Black ),
				new MapData( '*', "Blade Trap Vertical", Color.Cyan, Color.Black ),
				new MapData( 'o', "Blade Trap Horizontal", Color.Cyan, Color.Black ),
				new MapData( 'M', "Floating Mines", Color.Cyan, Color.Black ),
				new MapData( 'z', "Building - 512 (9 tiles)", Color.DarkGreen, Color.White ),
				new MapData( 'x', "Building - 1024 (17 tiles)", Color.DarkGreen, Color.White ),
				new MapData( 'v', "Building - 2048 (33 tiles)", Color.DarkGreen, Color.White ),
				new MapData( 'b', "Building Secret Exit", Color.DarkGreen, Color.White ),
				new MapData( '1', "Special1", Color.Violet, Color.White ),
				new MapData( '2', "Special2", Color.Violet, Color.White ),
				new MapData( '3', "Special3", Color.Violet, Color.White ),
				new MapData( '4', "Special4", Color.Violet, Color.White ),
				new MapData( '5', "Special5", Color.Violet, Color.White ),
				new MapData( '6', "Special6", Color.Violet, Color.White ),
				new MapData( '7', "Special7", Color.Violet, Color.White ),
				new MapData( '8', "Special8", Color.Violet, Color.White ),
				new MapData( '9', "Special9", Color.Violet, Color.White ),
				new MapData( '0', "Special0", Color.Violet, Color.White ),
			} );
			// Selects a palette item at once, so UpdateMapGrid always has a selected item to paint
			// with.
			lstMapTileTypes.SelectedIndex = 0;

			
			CreateNewBlankMap();
		}


		#endregion

		#region Event Handlers

		/// <summary>
		/// Resets the spinners to 75x75 before rebuilding, because CreateNewBlankMap takes its size
		/// from them.
		/// </summary>
		private void btnCreateMap_Click(object sender, System.EventArgs e)
		{
			numWidth.Value = 75;
			numHeight.Value = 75;
			CreateNewBlankMap();
		}

		private void btnCreateBlankMapSpecifiedSize_Click(object sender, System.EventArgs e)
		{
			CreateNewBlankMap();
		}

		/// <summary>
		/// Every cell is set to the same Inaccessible instance; a size of 0 in either spinner gives
		/// an empty grid.
		/// </summary>
		public void CreateNewBlankMap()
		{
			CurrentWidth = ( int ) Math.Round( numWidth.Value );
			CurrentHeight = ( int ) Math.Round( numHeight.Value );
			MapGrid.Clear();
			int TotalTiles = CurrentWidth * CurrentHeight;
			for( int i = 0; i < TotalTiles; ++i )
				MapGrid.Add( Inaccessible );
			UpdateDisplays();
		}

		/// <summary>
		/// Clears the export text and sizes the scroll area to the full grid plus a 1 px margin on
		/// each side; 75 tiles at size 11 give 2 + 75 * 12 = 902 px.
		/// </summary>
		public void UpdateDisplays()
		{
			txtMapText.Text = "";
			pnlContent.AutoScrollMinSize = new Size( 2 + CurrentWidth * ( TileSize + TileSpacing ), 2 + CurrentHeight * ( TileSize + TileSpacing ) );
			pnlContent.Invalidate();
		}

		/// <summary>
		/// The first pass finds the bounding box of the tiles that are not Inaccessible, and the
		/// second writes only the characters inside it, one line per row. If every tile is
		/// Inaccessible, MinX stays 10000 and MaxX stays 0, so nothing is written and the text
		/// comes out empty.
		/// </summary>
		public void UpdateMapText()
		{
			StringBuilder sb = new StringBuilder();
			int X = 0;
			int Y = 0;
			int MinX = 10000;
			int MaxX = 0;
			int MinY = 10000;
			int MaxY = 0;
			foreach ( MapData Data in MapGrid )
			{
				if ( Data != Inaccessible )
				{
					if ( X < MinX ) 
						MinX = X;
					if ( X > MaxX )
						MaxX = X;
					if ( Y < MinY )
						MinY = Y;
					if ( Y > MaxY )
						MaxY = Y;
						
				}
				++X;
				if ( X >= CurrentWidth )
				{
					X = 0;
					++Y;
				}
			}
			X = 0;
			Y = 0;
			foreach ( MapData Data in MapGrid )
			{
				if ( X >= MinX && X <= MaxX && Y >= MinY && Y <= MaxY )
				{
					sb.Append( Data.Char );
				}
				++X;
				if ( X >= CurrentWidth )
				{
					// Rows above MinY get no line break, and the loop stops once the row after
					// MaxY starts, so the text holds only the box's rows.
					if ( Y >= MinY )
					{
						sb.AppendLine();
					}
					X = 0;
					++Y;
					if ( Y > MaxY )
						break;
				}
			}
			txtMapText.Text = sb.ToString();
			txtMapText.SelectionStart = 0;
			txtMapText.SelectionLength = 0;
		}
		
		/// <summary>
		/// Clears the invalidated area, then draws every tile. Positions are shifted by
		/// AutoScrollPosition, which WinForms reports as zero or negative once the panel is
		/// scrolled.
		/// </summary>
		private void pnlContent_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			using ( SolidBrush b = new SolidBrush( pnlContent.BackColor ) )
			{
				g.FillRectangle( b, e.ClipRectangle );
			}
			int X = 0;
			int Y = 0;
			foreach( MapData Data in MapGrid )
			{
				g.FillRectangle( Data.DisplayColorBrush, 
									1 + X * ( TileSize + TileSpacing ) + pnlContent.AutoScrollPosition.X, 
									1 + Y * ( TileSize + TileSpacing ) + pnlContent.AutoScrollPosition.Y, 
									TileSize, TileSize );
				// The character is drawn slightly up and left of the tile origin (-3, -2 px) so it
				// sits over the small swatch.
				if ( Data.ShowChar && Data.CharString != " " )
				{
					g.DrawString( Data.CharString, paintFont, Data.TextColorBrush, 1 + X * ( TileSize + TileSpacing ) - 3 + pnlContent.AutoScrollPosition.X, 1 + Y * ( TileSize + TileSpacing ) - 2 + pnlContent.AutoScrollPosition.Y );
				}

				++X;
				if ( X >= CurrentWidth )
				{
					X = 0;
					++Y;
				}
			}


		}


		/// <summary>
		/// Draws the highlight from the Focus state flag, then a TileSize square swatch and the
		/// item's text to its right.
		/// </summary>
		private void lstMapTileTypes_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			Graphics g = e.Graphics;
			MapData Data = ( MapData ) lstMapTileTypes.Items[ e.Index ];
			bool Selected = ( ( e.State & DrawItemState.Focus ) == DrawItemState.Focus );
			if ( Selected )
				g.FillRectangle( SystemBrushes.Highlight, e.Bounds );
			else 
			{
				using ( SolidBrush b = new SolidBrush( e.BackColor ) )
				{
					g.FillRectangle( b, e.Bounds );
				}
			}
			// Centres the swatch vertically; a 13 px row with TileSize 11 puts it at Bounds.Y + 1.
			Rectangle ColorBounds = new Rectangle( e.Bounds.X + 1, e.Bounds.Y + ( e.Bounds.Height - TileSize ) / 2, TileSize, TileSize );
			g.FillRectangle( Data.DisplayColorBrush, ColorBounds );

			// The system highlight brush is cloned because the using block disposes the brush
			// afterward, and a shared system brush must not be disposed.
			using ( SolidBrush b = Selected ? ( SolidBrush ) SystemBrushes.HighlightText.Clone() : new SolidBrush( e.ForeColor ) )
			{
				g.DrawString( Data.ToString(), e.Font, b, ColorBounds.Right + 2, e.Bounds.Top );
			}
		}

		/// <summary>
		/// The text box is made writable only for the paste. Clearing it first makes the text box
		/// hold only the clipboard contents, which are then parsed and cleared again.
		/// </summary>
		private void btnImportData_Click(object sender, System.EventArgs e)
		{
			txtMapText.Text = "";
			txtMapText.SelectAll();
			txtMapText.ReadOnly = false;
			txtMapText.Paste();
			txtMapText.ReadOnly = true;
			ReadFromMapText( txtMapText.Text );
			txtMapText.Text = "";
		}

		private void btnExportData_Click(object sender, System.EventArgs e)
		{
			// Rebuilds the trimmed text first, so the clipboard gets the current grid.
			UpdateMapText();
			txtMapText.SelectAll();
			txtMapText.Copy();
		}

		/// <summary>
		/// Each non-newline character becomes one cell. CR and LF both end the row, so CRLF and LF
		/// text parse the same way. A row counts toward the height when its first character
		/// arrives, and the width is the longest row. "FF\r\nF." gives width 2, height 2 and four
		/// cells. Empty text leaves width 1 and height 0.
		/// </summary>
		private void ReadFromMapText( string mapText )
		{
			MapGrid.Clear();
			int i = 0;
			int RowWidth = 0;
			CurrentHeight = 0;
			CurrentWidth = 1;
			while( i < mapText.Length )
			{
				char Char = mapText[ i ];
				if ( Char == '\n' || Char == '\r' )
				{
					++i;
					RowWidth = 0;
					continue;
				}
				else
				{
					MapData Data = FindMatchingMapData( Char );
					MapGrid.Add( Data );
				}
				++i;
				++RowWidth;
				if ( RowWidth == 1 )
					++CurrentHeight;
				if ( RowWidth > CurrentWidth )
					CurrentWidth = RowWidth;
			}
			if ( RowWidth > CurrentWidth )
				CurrentWidth = RowWidth;
			// Writes the parsed size back to the spinners, so a later blank map or reload starts
			// from these values.
			numWidth.Value = CurrentWidth;
			numHeight.Value = CurrentHeight;
			UpdateDisplays();
		}

		/// <summary>
		/// Takes the first palette entry whose character matches, so palette order decides between
		/// duplicates; unknown characters become Inaccessible.
		/// </summary>
		private MapData FindMatchingMapData( char c )
		{
			for ( int i = 0; i < lstMapTileTypes.Items.Count; ++i )
			{
				MapData Data = ( MapData )lstMapTileTypes.Items[ i ];
				if ( Data.Char == c )
					return Data;
			}
			return Inaccessible;
		}
		#endregion

		#region Windows Form Designer generated code

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		private Panel pnlControls;
		private DrawPanel pnlContent;
		private Label label2;
		private NumericUpDown numHeight;
		private Label label1;
		private NumericUpDown numWidth;
		private TextBox txtMapText;
		private Button btnCreateMap;
		private Button btnSaveInternal;
		private ListBox lstMapTileTypes;
		private Button btnImportData;
		private Button btnExportData;
		private RadioButton rbSizeFill;
		private RadioButton rbSize3;
		private RadioButton rbSize1;
		private RadioButton rbSize2;
		private Label label3;
		private NumericUpDown numSizePerTile;
		private Button btnReloadInternal;
		private Button btnCreateBlankMapSpecifiedSize;

		private System.ComponentModel.IContainer components = null;


		/// <summary>
		/// Designer layout: rbSize1 starts checked, tile size is 1..64 with default 11, and the
		/// width and height spinners allow up to 1000 with default 75.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlControls = new System.Windows.Forms.Panel();
			this.btnCreateBlankMapSpecifiedSize = new System.Windows.Forms.Button();
			this.btnReloadInternal = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.numSizePerTile = new System.Windows.Forms.NumericUpDown();
			this.rbSize2 = new System.Windows.Forms.RadioButton();
			this.rbSizeFill = new System.Windows.Forms.RadioButton();
			this.rbSize3 = new System.Windows.Forms.RadioButton();
			this.rbSize1 = new System.Windows.Forms.RadioButton();
			this.btnImportData = new System.Windows.Forms.Button();
			this.btnExportData = new System.Windows.Forms.Button();
			this.lstMapTileTypes = new System.Windows.Forms.ListBox();
			this.btnSaveInternal = new System.Windows.Forms.Button();
			this.btnCreateMap = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.numHeight = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.numWidth = new System.Windows.Forms.NumericUpDown();
			this.txtMapText = new System.Windows.Forms.TextBox();
			this.pnlContent = new MapEditor.DrawPanel();
			this.pnlControls.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.numSizePerTile ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.numHeight ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.numWidth ) ).BeginInit();
			this.SuspendLayout();
			// 
			// pnlControls
			// 
			this.pnlControls.BackColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 0 ) ) ) ), ( ( int )( ( ( byte )( 0 ) ) ) ), ( ( int )( ( ( byte )( 0 ) ) ) ), ( ( int )( ( ( byte )( 1 ) ) ) ) );
			this.pnlControls.Controls.Add( this.btnCreateBlankMapSpecifiedSize );
			this.pnlControls.Controls.Add( this.btnReloadInternal );
			this.pnlControls.Controls.Add( this.label3 );
			this.pnlControls.Controls.Add( this.numSizePerTile );
			this.pnlControls.Controls.Add( this.rbSize2 );
			this.pnlControls.Controls.Add( this.rbSizeFill );
			this.pnlControls.Controls.Add( this.rbSize3 );
			this.pnlControls.Controls.Add( this.rbSize1 );
			this.pnlControls.Controls.Add( this.btnImportData );
			this.pnlControls.Controls.Add( this.btnExportData );
			this.pnlControls.Controls.Add( this.lstMapTileTypes );
			this.pnlControls.Controls.Add( this.btnSaveInternal );
			this.pnlControls.Controls.Add( this.btnCreateMap );
			this.pnlControls.Controls.Add( this.label2 );
			this.pnlControls.Controls.Add( this.numHeight );
			this.pnlControls.Controls.Add( this.label1 );
			this.pnlControls.Controls.Add( this.numWidth );
			this.pnlControls.Controls.Add( this.txtMapText );
			this.pnlControls.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlControls.Location = new System.Drawing.Point( 0, 0 );
			this.pnlControls.Name = "pnlControls";
			this.pnlControls.Size = new System.Drawing.Size( 244, 911 );
			this.pnlControls.TabIndex = 0;
			// 
			// btnCreateBlankMapSpecifiedSize
			// 
			this.btnCreateBlankMapSpecifiedSize.ForeColor = System.Drawing.Color.Red;
			this.btnCreateBlankMapSpecifiedSize.Location = new System.Drawing.Point( 123, 50 );
			this.btnCreateBlankMapSpecifiedSize.Name = "btnCreateBlankMapSpecifiedSize";
			this.btnCreateBlankMapSpecifiedSize.Size = new System.Drawing.Size( 115, 23 );
			this.btnCreateBlankMapSpecifiedSize.TabIndex = 17;
			this.btnCreateBlankMapSpecifiedSize.Text = "Blank Specified Size";
			this.btnCreateBlankMapSpecifiedSize.UseVisualStyleBackColor = true;
			this.btnCreateBlankMapSpecifiedSize.Click += new System.EventHandler( this.btnCreateBlankMapSpecifiedSize_Click );
			// 
			// btnReloadInternal
			// 
			this.btnReloadInternal.ForeColor = System.Drawing.Color.Red;
			this.btnReloadInternal.Location = new System.Drawing.Point( 12, 235 );
			this.btnReloadInternal.Name = "btnReloadInternal";
			this.btnReloadInternal.Size = new System.Drawing.Size( 109, 23 );
			this.btnReloadInternal.TabIndex = 16;
			this.btnReloadInternal.Text = "Reload Saved";
			this.btnReloadInternal.UseVisualStyleBackColor = true;
			this.btnReloadInternal.Click += new System.EventHandler( this.btnReloadInternal_Click );
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point( 9, 879 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 69, 13 );
			this.label3.TabIndex = 15;
			this.label3.Text = "Size Per Tile:";
			// 
			// numSizePerTile
			// 
			this.numSizePerTile.Location = new System.Drawing.Point( 84, 877 );
			this.numSizePerTile.Maximum = new decimal( new int[] { 64, 0, 0, 0} );
			this.numSizePerTile.Minimum = new decimal( new int[] { 1, 0, 0, 0} );
			this.numSizePerTile.Name = "numSizePerTile";
			this.numSizePerTile.Size = new System.Drawing.Size( 48, 20 );
			this.numSizePerTile.TabIndex = 14;
			this.numSizePerTile.Value = new decimal( new int[] { 11, 0, 0, 0} );
			this.numSizePerTile.ValueChanged += new System.EventHandler( this.numSizePerTile_ValueChanged );
			// 
			// rbSize2
			// 
			this.rbSize2.AutoSize = true;
			this.rbSize2.Location = new System.Drawing.Point( 54, 854 );
			this.rbSize2.Name = "rbSize2";
			this.rbSize2.Size = new System.Drawing.Size( 36, 17 );
			this.rbSize2.TabIndex = 13;
			this.rbSize2.Text = "x3";
			this.rbSize2.UseVisualStyleBackColor = true;
			// 
			// rbSizeFill
			// 
			this.rbSizeFill.AutoSize = true;
			this.rbSizeFill.Location = new System.Drawing.Point( 138, 854 );
			this.rbSizeFill.Name = "rbSizeFill";
			this.rbSizeFill.Size = new System.Drawing.Size( 37, 17 );
			this.rbSizeFill.TabIndex = 12;
			this.rbSizeFill.Text = "Fill";
			this.rbSizeFill.UseVisualStyleBackColor = true;
			// 
			// rbSize3
			// 
			this.rbSize3.AutoSize = true;
			this.rbSize3.Location = new System.Drawing.Point( 96, 854 );
			this.rbSize3.Name = "rbSize3";
			this.rbSize3.Size = new System.Drawing.Size( 36, 17 );
			this.rbSize3.TabIndex = 11;
			this.rbSize3.Text = "x5";
			this.rbSize3.UseVisualStyleBackColor = true;
			// 
			// rbSize1
			// 
			this.rbSize1.AutoSize = true;
			this.rbSize1.Checked = true;
			this.rbSize1.Location = new System.Drawing.Point( 12, 854 );
			this.rbSize1.Name = "rbSize1";
			this.rbSize1.Size = new System.Drawing.Size( 36, 17 );
			this.rbSize1.TabIndex = 10;
			this.rbSize1.TabStop = true;
			this.rbSize1.Text = "x1";
			this.rbSize1.UseVisualStyleBackColor = true;
			// 
			// btnImportData
			// 
			this.btnImportData.ForeColor = System.Drawing.Color.Red;
			this.btnImportData.Location = new System.Drawing.Point( 12, 206 );
			this.btnImportData.Name = "btnImportData";
			this.btnImportData.Size = new System.Drawing.Size( 109, 23 );
			this.btnImportData.TabIndex = 9;
			this.btnImportData.Text = "Import Data";
			this.btnImportData.UseVisualStyleBackColor = true;
			this.btnImportData.Click += new System.EventHandler( this.btnImportData_Click );
			// 
			// btnExportData
			// 
			this.btnExportData.ForeColor = System.Drawing.Color.Blue;
			this.btnExportData.Location = new System.Drawing.Point( 127, 206 );
			this.btnExportData.Name = "btnExportData";
			this.btnExportData.Size = new System.Drawing.Size( 111, 23 );
			this.btnExportData.TabIndex = 8;
			this.btnExportData.Text = "Export Data";
			this.btnExportData.UseVisualStyleBackColor = true;
			this.btnExportData.Click += new System.EventHandler( this.btnExportData_Click );
			// 
			// lstMapTileTypes
			// 
			this.lstMapTileTypes.FormattingEnabled = true;
			this.lstMapTileTypes.Location = new System.Drawing.Point( 12, 269 );
			this.lstMapTileTypes.Name = "lstMapTileTypes";
			this.lstMapTileTypes.Size = new System.Drawing.Size( 226, 563 );
			this.lstMapTileTypes.TabIndex = 7;
			this.lstMapTileTypes.DrawItem += new System.Windows.Forms.DrawItemEventHandler( this.lstMapTileTypes_DrawItem );
			// 
			// btnSaveInternal
			// 
			this.btnSaveInternal.ForeColor = System.Drawing.Color.Blue;
			this.btnSaveInternal.Location = new System.Drawing.Point( 127, 235 );
			this.btnSaveInternal.Name = "btnSaveInternal";
			this.btnSaveInternal.Size = new System.Drawing.Size( 111, 23 );
			this.btnSaveInternal.TabIndex = 6;
			this.btnSaveInternal.Text = "Save Internal";
			this.btnSaveInternal.UseVisualStyleBackColor = true;
			this.btnSaveInternal.Click += new System.EventHandler( this.btnSaveInternal_Click );
			// 
			// btnCreateMap
			// 
			this.btnCreateMap.ForeColor = System.Drawing.Color.Red;
			this.btnCreateMap.Location = new System.Drawing.Point( 12, 50 );
			this.btnCreateMap.Name = "btnCreateMap";
			this.btnCreateMap.Size = new System.Drawing.Size( 105, 23 );
			this.btnCreateMap.TabIndex = 5;
			this.btnCreateMap.Text = "Blank Default Size";
			this.btnCreateMap.UseVisualStyleBackColor = true;
			this.btnCreateMap.Click += new System.EventHandler( this.btnCreateMap_Click );
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point( 120, 25 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 12, 13 );
			this.label2.TabIndex = 4;
			this.label2.Text = "x";
			// 
			// numHeight
			// 
			this.numHeight.Location = new System.Drawing.Point( 171, 24 );
			this.numHeight.Maximum = new decimal( new int[] { 1000, 0, 0, 0} );
			this.numHeight.Name = "numHeight";
			this.numHeight.Size = new System.Drawing.Size( 67, 20 );
			this.numHeight.TabIndex = 3;
			this.numHeight.Value = new decimal( new int[] { 75, 0, 0, 0} );
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point( 9, 7 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 54, 13 );
			this.label1.TabIndex = 2;
			this.label1.Text = "Map Size:";
			// 
			// numWidth
			// 
			this.numWidth.Location = new System.Drawing.Point( 12, 23 );
			this.numWidth.Maximum = new decimal( new int[] { 1000, 0, 0, 0} );
			this.numWidth.Name = "numWidth";
			this.numWidth.Size = new System.Drawing.Size( 67, 20 );
			this.numWidth.TabIndex = 1;
			this.numWidth.Value = new decimal( new int[] { 75, 0, 0, 0} );
			// 
			// txtMapText
			// 
			this.txtMapText.Font = new System.Drawing.Font( "Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( byte )( 0 ) ) );
			this.txtMapText.Location = new System.Drawing.Point( 12, 79 );
			this.txtMapText.MaxLength = 400000;
			this.txtMapText.Multiline = true;
			this.txtMapText.Name = "txtMapText";
			this.txtMapText.ReadOnly = true;
			this.txtMapText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtMapText.Size = new System.Drawing.Size( 226, 121 );
			this.txtMapText.TabIndex = 0;
			this.txtMapText.WordWrap = false;
			// 
			// pnlContent
			// 
			this.pnlContent.AutoScroll = true;
			this.pnlContent.BackColor = System.Drawing.Color.Silver;
			this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContent.Location = new System.Drawing.Point( 244, 0 );
			this.pnlContent.Name = "pnlContent";
			this.pnlContent.Size = new System.Drawing.Size( 1151, 911 );
			this.pnlContent.TabIndex = 1;
			this.pnlContent.Paint += new System.Windows.Forms.PaintEventHandler( this.pnlContent_Paint );
			this.pnlContent.MouseMove += new System.Windows.Forms.MouseEventHandler( this.pnlContent_MouseMove );
			this.pnlContent.Scroll += new System.Windows.Forms.ScrollEventHandler( this.pnlContent_Scroll );
			this.pnlContent.MouseDown += new System.Windows.Forms.MouseEventHandler( this.pnlContent_MouseDown );
			this.pnlContent.MouseUp += new System.Windows.Forms.MouseEventHandler( this.pnlContent_MouseUp );
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 1395, 911 );
			this.Controls.Add( this.pnlContent );
			this.Controls.Add( this.pnlControls );
			this.Name = "Form1";
			this.Text = "Valley 2 Map Slice Editor";
			this.pnlControls.ResumeLayout( false );
			this.pnlControls.PerformLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.numSizePerTile ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.numHeight ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.numWidth ) ).EndInit();
			this.ResumeLayout( false );

		}

		#endregion

		/// <summary>
		/// The middle button copies the clicked cell's type into the palette selection. The right
		/// button always flood-fills. The left button starts a stroke, and with Shift held it
		/// paints the first cell and keeps it as the axis-lock anchor.
		/// </summary>
		private void pnlContent_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( e.Button == MouseButtons.Middle )
			{
				int X = e.X;
				int Y = e.Y;
				X -= pnlContent.AutoScrollPosition.X;
				Y -= pnlContent.AutoScrollPosition.Y;
				if ( X < 1 || Y < 1 )
					return;
				// Pixel to cell: with no scroll and TileSize 11, x = 40 gives (40 - 1) / 12 = 3.
				int PosX = ( X - 1 ) / ( TileSize + TileSpacing );
				int PosY = ( Y - 1 ) / ( TileSize + TileSpacing );
				MapData Data = GetMapGridDataFromCoordinate( PosX, PosY );
				if ( Data != null ) 
					lstMapTileTypes.SelectedItem = Data;
			}
			else if ( e.Button == MouseButtons.Right )
			{
				UpdateMapGrid( e.X, e.Y, e.Button == MouseButtons.Right, true );
			}
			else
			{
				IsPanelContentMouseDown = true;
				LockedToX = false;
				LockedToY = false;
				if ( IsShiftKeydown )
					LockedPoint = UpdateMapGrid( e.X, e.Y, false, true );
				else 
					LockedPoint = new Point( -1, -1 );
				lastDragX = e.X;
				lastDragY = e.Y;
			}
		}

		/// <summary>
		/// Paints the release point and repaints, then clears all stroke and lock state for the
		/// next drag.
		/// </summary>
		private void pnlContent_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( e.Button != MouseButtons.Left )
				return;
			IsPanelContentMouseDown = false;
			UpdateMapGrid( e.X, e.Y, false, true );
			LockedToX = false;
			LockedToY = false;
			LockedPoint = new Point( -1, -1 );
			lastDragX = e.X;
			lastDragY = e.Y;
			accumulatedDragX = 0;
			accumulatedDragY = 0;
		}

		/// <summary>
		/// Pressing Shift partway through a drag sets the anchor at the current cell. Once the
		/// pointer has moved more than 4 px, the stroke locks: more vertical movement fixes the
		/// column (LockedToX), otherwise the row is fixed.
		/// </summary>
		private void pnlContent_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( IsPanelContentMouseDown )
			{
				if ( IsShiftKeydown )
				{
					if ( LockedPoint.X < 0 )
					{
						LockedToX = false;
						LockedToY = false;
						LockedPoint = UpdateMapGrid( e.X, e.Y, false, true );
					}
				}
				
				if ( LockedPoint.X >= 0 && LockedPoint.Y >= 0 && !LockedToX && !LockedToY )
				{
					accumulatedDragX += Math.Abs( lastDragX - e.X );
					accumulatedDragY += Math.Abs( lastDragY - e.Y );
					
					if ( accumulatedDragX > 4 || accumulatedDragY > 4 )
					{
						if ( accumulatedDragX < accumulatedDragY )
							LockedToX = true;
						else 
							LockedToY = true;
					}
				}
				// Steps pixel by pixel from the last point so fast moves leave no gaps. Diagonal
				// steps come first, then the remaining X, then the remaining Y; (10,10) to (14,12)
				// visits (11,11), (12,12), (13,12), (14,12). Only the final call repaints.
				while ( lastDragX != e.X && lastDragY != e.Y )
				{
					if ( lastDragX < e.X )
						++lastDragX;
					else 
						--lastDragX;
					if ( lastDragY < e.Y )
						++lastDragY;
					else 
						--lastDragY;
					UpdateMapGrid( lastDragX, lastDragY, false, false );
				}
				while ( lastDragX != e.X )
				{
					if ( lastDragX < e.X )
						++lastDragX;
					else 
						--lastDragX;
					UpdateMapGrid( lastDragX, lastDragY, false, false );
				}
				while ( lastDragY != e.Y )
				{
					if ( lastDragY < e.Y )
						++lastDragY;
					else 
						--lastDragY;
					UpdateMapGrid( lastDragX, lastDragY, false, false );
				}
				UpdateMapGrid( e.X, e.Y, false, true );
				lastDragX = e.X;
				lastDragY = e.Y;
			}
		}

		/// <summary>
		/// Maps a panel pixel to a cell, replaces the locked coordinate with the anchor's, and
		/// paints the selected type with a 1x1, 3x3 or 5x5 brush or a flood fill. It returns the
		/// cell, or (-1,-1) for clicks in the top or left margin and in Fill mode.
		/// </summary>
		private Point UpdateMapGrid( int X, int Y, bool ShouldDoFill, bool UpdateDisplaysAtAll )
		{
			X -= pnlContent.AutoScrollPosition.X;
			Y -= pnlContent.AutoScrollPosition.Y;
			if ( X < 1 || Y < 1 )
				return new Point( -1, -1 );
			int PosX = ( X - 1 ) / ( TileSize + TileSpacing );
			int PosY = ( Y - 1 ) / ( TileSize + TileSpacing );
			if ( LockedToX )
				PosX = LockedPoint.X;
			if ( LockedToY )
				PosY = LockedPoint.Y;
			MapData Data = ( MapData )lstMapTileTypes.SelectedItem;
			if ( rbSize1.Checked && !ShouldDoFill )
				SetMapGridFromCoordinate( PosX, PosY, Data );
			else if ( rbSize2.Checked && !ShouldDoFill )
			{
				for ( int i = PosX - 1; i <= PosX + 1; ++i )
					for ( int j = PosY - 1; j <= PosY + 1; ++j )
						SetMapGridFromCoordinate( i, j, Data );
			}
			else if ( rbSize3.Checked && !ShouldDoFill )
			{
				for ( int i = PosX - 2; i <= PosX + 2; ++i )
					for ( int j = PosY - 2; j <= PosY + 2; ++j )
						SetMapGridFromCoordinate( i, j, Data );
			}
			else if ( rbSizeFill.Checked || ShouldDoFill )
			{
				MapGridDistances.Clear();
				foreach ( MapData aData in MapGrid )
				{
					MapGridDistances.Add( -1 );
				}
				MapData DataWanted = null;
				// Seeds the fill at depth 0 and records the clicked cell's type. If the click is
				// outside the grid, the seed fails and nothing is filled.
				if ( SetMapGridDistanceFromCoordinate( PosX, PosY, 0, ref DataWanted ) )
				{
					int CurrentDepth = 1;
					int Mods = 0;
					int CellX = 0;
					int CellY = 0;
					// Each pass scans the whole grid and marks unreached 4-neighbours of last
					// pass's cells that match the seed type. Passes stop when one marks nothing,
					// so a fill costs about cells times the longest path.
					do
					{
						Mods = 0;
						CellX = 0;
						CellY = 0;
						for ( int i = 0; i < MapGridDistances.Count; ++i )
						{
							int Distance = MapGridDistances[ i ];
							if ( Distance == CurrentDepth - 1 )
							{
								if ( SetMapGridDistanceFromCoordinate( CellX + 1, CellY, CurrentDepth, ref DataWanted ) )
									++Mods;
								if ( SetMapGridDistanceFromCoordinate( CellX - 1, CellY, CurrentDepth, ref DataWanted ) )
									++Mods;
								if ( SetMapGridDistanceFromCoordinate( CellX, CellY + 1, CurrentDepth, ref DataWanted ) )
									++Mods;
								if ( SetMapGridDistanceFromCoordinate( CellX, CellY - 1, CurrentDepth, ref DataWanted ) )
									++Mods;
							}
							++CellX;
							if ( CellX >= CurrentWidth )
							{
								CellX = 0;
								++CellY;
							}
						}
						++CurrentDepth;
					}
					while ( Mods > 0 );
					// Paints every reached cell, including the seed.
					CellX = 0;
					CellY = 0;
					foreach ( int Distance in MapGridDistances )
					{
						if ( Distance >= 0 )
							SetMapGridFromCoordinate( CellX, CellY, Data );
						++CellX;
						if ( CellX >= CurrentWidth )
						{
							CellX = 0;
							++CellY;
						}
					}
				}
			}
			if ( UpdateDisplaysAtAll )
				UpdateDisplays();
			// Fill mode never returns an anchor, so axis locking cannot start while Fill is
			// checked.
			if ( rbSizeFill.Checked )
				return new Point( -1, -1 );
			return new Point( PosX, PosY );
		}

		/// <summary>
		/// Marks one cell for the fill and returns false if it is out of range or already reached.
		/// Depth 0 records the seed's type in Data; any other depth only accepts cells holding that
		/// same entry.
		/// </summary>
		private bool SetMapGridDistanceFromCoordinate( int Col, int Row, int Distance, ref MapData Data )
		{
			if ( Col < 0 || Row < 0 || Col >= CurrentWidth || Row >= CurrentHeight )
				return false;
			int Index = Row * CurrentWidth + Col;
			if ( Index < 0 || Index >= MapGrid.Count )
				return false;
			if ( MapGridDistances[ Index ] >= 0 )
				return false;
			if ( Distance == 0 )
				Data = MapGrid[ Index ];
			else if ( Data != MapGrid[ Index ] )
				return false;
			MapGridDistances[ Index ] = Distance;
			return true;
		}

		/// <summary>
		/// Returns null for cells outside the grid, and MouseDown then leaves the selection
		/// unchanged.
		/// </summary>
		private MapData GetMapGridDataFromCoordinate( int Col, int Row )
		{
			if ( Col < 0 || Row < 0 || Col >= CurrentWidth || Row >= CurrentHeight )
				return null;
			int Index = Row * CurrentWidth + Col;
			if ( Index < 0 || Index >= MapGrid.Count )
				return null;
			return MapGrid[ Index ];
		}

		/// <summary>
		/// Out-of-range cells are ignored, so brushes near the edge are clipped.
		/// </summary>
		private void SetMapGridFromCoordinate( int Col, int Row, MapData Data )
		{
			if ( Col < 0 || Row < 0 || Col >= CurrentWidth || Row >= CurrentHeight )
				return;
			int Index = Row * CurrentWidth + Col;
			if ( Index < 0 || Index >= MapGrid.Count )
				return;
			MapGrid[ Index ] = Data;
		}

		/// <summary>
		/// Repaints because tile positions depend on AutoScrollPosition.
		/// </summary>
		private void pnlContent_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			pnlContent.Invalidate();
		}

		/// <summary>
		/// A new tile size changes both the scroll area and every tile's position.
		/// </summary>
		private void numSizePerTile_ValueChanged(object sender, System.EventArgs e)
		{
			UpdateDisplays();
		}

		/// <summary>
		/// Unlike export, this keeps every row and column untrimmed, with a line break after each
		/// row, so Reload rebuilds the same width and height through ReadFromMapText.
		/// </summary>
		private void btnSaveInternal_Click(object sender, System.EventArgs e)
		{
			StringBuilder sb = new StringBuilder();
			int X = 0;
			foreach ( MapData Data in MapGrid )
			{
				sb.Append( Data.Char );
				++X;
				if ( X >= CurrentWidth )
				{
					sb.AppendLine();
					X = 0;
				}
			}
			InternalSavedMapText = sb.ToString();
		}

		private void btnReloadInternal_Click(object sender, System.EventArgs e)
		{
			if ( InternalSavedMapText != "" )
				ReadFromMapText( InternalSavedMapText );
		}

		/// <summary>
		/// Reads the live keyboard state at the moment of the event, not a value carried with the
		/// event.
		/// </summary>
		public bool IsShiftKeydown
		{
			get
			{
				return ( Control.ModifierKeys & Keys.Shift ) != 0;
			}
		}
	}
}
