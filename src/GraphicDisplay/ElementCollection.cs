/*
 * Keeps a sequence of display elements in two linked stores: a DataTable that the grid shows and
 * that is read from and written to XML, and a DisplayElementCollection of live element objects
 * keyed by the text of their ID. The row's ID column ties each row to its element. Loading builds
 * one element per table row, new elements are cloned from the grid's current element and placed
 * just after it in Sequence order, and deleting removes from both stores. The caller must assign
 * the CurrencyManager first, because CurrentDataRow and every method built on it use it to find
 * the current row.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using renriren.Common;


namespace GraphicDisplay
{
	/// <summary>
	/// Sorted by the string key, so order is lexical rather than numeric: ID 10 sorts before ID 2.
	/// Index lookups follow key order, not Sequence.
	/// </summary>
	public class DisplayElementCollection : System.Collections.SortedList
	{
		public DisplayElement this[ int index ] 
		{ 
			get
			{
				return GetByIndex( index ) as DisplayElement;
			}
		}
		public DisplayElement this[ string Ref ] 
		{ 
			get
			{
				return base[ Ref ] as DisplayElement;
			}
		}

		public void Add( DisplayElement de )
		{
			// Keyed on the ID as text. Adding a second element with the same ID throws, as
			// SortedList.Add does for a duplicate key.
			Add( de.ID.ToString() , de );
		}

		public DisplayElement this[ DataRow row ] 
		{ 
			get
			{
				// Looks up by the row's ID column, so the row must carry the same ID as its
				// element.
				int Ref = ElementStorage.GetRefFromRow( row );
				return this[ Ref.ToString() ];
			}

		}

	}



	/* ElementStorage contains the actual definitioon of the sequence and the manner in which these are stored in the XML file.
	 */
	public class ElementStorage
	{
		public static int GetRefFromRow( DataRow dr )
		{
			// The column is typed Int16, so the boxed value has to be unboxed as short; a direct
			// (int) cast would throw InvalidCastException.
			return (short) dr["ID"];
		}

		public static void SetRefFromRow( DataRow dr , int Ref )
		{
			dr["ID"] = Ref;
		}

		public int MemorySize()
		{
			int total = 0;

			// Sums each element's own size estimate. An image element counts its pixel data only
			// after ResizeImage has run for it, because that is where its usage size is set.
			for( int t = 0 ; t < ElementList.Count ; t++ )
			{
				DisplayElement de = (DisplayElement)ElementList.GetByIndex( t );
				total += de.ElementSize();
			}

			return total;
		}

		private CurrencyManager fcurrencyManager = null;

		public CurrencyManager currencyManager
		{
			get { return fcurrencyManager; }
			set { fcurrencyManager = value; }
		}

		public DataView dataView
		{
			get { return ElementView; }
		}

		public DataTable dataTable
		{
			get { return ElementTable; }
		}

		public void Clear()
		{
			dataSet.Clear();
			ElementList.Clear();
			// Restarts the ID counter so elements created afterwards number from 0 again.
			DisplayElement.ResetID();
		}

		// this is the dataset that holds all the information retrieved from the XML file
		private DisplayElementCollection ElementList = new DisplayElementCollection();
		private DataSet dataSet = new DataSet();
		private DataTable ElementTable = new DataTable("Elements" );
		private DataView ElementView = null;

		public ElementStorage()
		{
			dataSet.Tables.Add( ElementTable );
			CreateTableSchema( ElementTable );
			ElementView = new DataView( ElementTable );
			// Elements go into the table directly; a view that allows new rows lets Mono's
			// read-only DataGrid start an edit on an empty list, which throws.
			ElementView.AllowNew = false;
		}

		private DisplayElement CreateDisplayElement( DataRow dr )
		{
			string ElementType = DisplayElement.GetElementType( dr );
			// With no original, this gives a default element of the type named in the row. An
			// unknown type name gives null.
			DisplayElement de = CloneDisplayElement( null , ElementType );
			if( de == null )
				throw new Exception( string.Format( "Re3cord Type ({0}) not recognised" , ElementType ));

			// Replaces the ID handed out by the constructor with the one in the row, along with
			// the other stored fields.
			de.FillDisplayElementFromRow( dr );
			return de;
		}

		private DataRow CreateRow( DisplayElement ed )
		{
			return null;
		}

		public void LoadXMLFile( string filename )
		{
			// clear all storage associated with this element storage
			Clear();

			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are refused and no resolver is set, so reading the file cannot pull in
				// external entities.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using( XmlReader reader = XmlReader.Create( filename , settings ) )
					dataSet.ReadXml( reader );
				int t = 0;
				// Rows are renumbered 0, 1, 2 and so on in table order, replacing any IDs from the
				// file, so each loaded element's key matches its row.
				DisplayElement.ResetID();
				foreach( DataRow dr in ElementTable.Rows )
				{
					// A bad row is logged with the running count and skipped, so one unreadable
					// element does not stop the rest from loading.
					try
					{
						SetRefFromRow( dr , t++ );
						DisplayElement de = CreateDisplayElement( dr );
						ElementList.Add( de );

						// 03/11/05 add this to preload the stores for images and movies

						de.LoadDynamicStores( true );
						// Loading for screen display and releasing at once reports an unreadable
						// image or movie now, and a failed load empties that element's file name.
						de.UnLoadDynamicStores();
					}
					catch(Exception exp )
					{
						ApplicationLogger.ErrorShow(this, t.ToString(),exp.Message);
					}

				}
				// Marks the loaded and renumbered rows as unchanged so IsChanges reports only edits
				// made after loading.
				dataSet.AcceptChanges();
			}
			catch( Exception exp )
			{
				// Any failure is rethrown with the message prefixed. The storage was cleared
				// beforehand, so a failed load leaves it empty or partly filled.
				throw new Exception( string.Format("Unable to Open XML file : {0}" , exp ));
			}
		}

		public void SaveXMLFile( string filename )
		{
			try
			{
				dataSet.WriteXml( filename );
				// Accepting after the write makes IsChanges false and drops rows marked deleted,
				// until the next edit.
				dataSet.AcceptChanges();
			}
			catch( Exception exp )
			{
				throw new Exception( string.Format("Unable to Save XML file : {0}" , exp ));
			}
		}

		public bool IsChanges()
		{
			DataTable changes = ElementTable.GetChanges();
			return ( changes != null );
		}

		public void AcceptChanges()
		{
			ElementTable.AcceptChanges();
		}

		public void BindToGrid( DataGrid grid , Configuration config )
		{
			grid.DataSource = ElementView;
			CreateDataGridTableStyle( grid , config );
		}

		// note that the DataTable does not hold any reference to the DisplayElement
		// it merely holds copies of the variables reqd for display on the grid control
		private void CreateTableSchema( DataTable table )
		{
			DataColumn dc;

			dc = new DataColumn("ID", System.Type.GetType("System.Int16") );
			table.Columns.Add(dc);
			dc = new DataColumn("Sequence" , System.Type.GetType("System.Int16") );
			table.Columns.Add(dc);
			dc = new DataColumn("Delay" , System.Type.GetType("System.Int32") );
			table.Columns.Add(dc);
			dc = new DataColumn("Type" , System.Type.GetType("System.String") );
			table.Columns.Add(dc);
			dc = new DataColumn("Desc" , System.Type.GetType("System.String") );
			table.Columns.Add(dc);
			dc = new DataColumn("ClearDisplay" , System.Type.GetType("System.Boolean") );
			table.Columns.Add(dc);
			dc = new DataColumn("LocationX" , System.Type.GetType("System.Int16") );
			table.Columns.Add(dc);
			dc = new DataColumn("LocationY" , System.Type.GetType("System.Int16") );
			table.Columns.Add(dc);
			dc = new DataColumn("LoopControl" , System.Type.GetType("System.String") );
			table.Columns.Add(dc);
			dc = new DataColumn("LoopCount" , System.Type.GetType("System.Int16") );
			table.Columns.Add(dc);
			dc = new DataColumn("LoopDisplay" , System.Type.GetType("System.String") );
			table.Columns.Add(dc);
			// Shows the loop mode with its count for Start and Repeat; for example LoopControl
			// 'Start' with LoopCount 3 gives 'Start(3)'. End or an empty value shows as it is.
			dc.Expression = "IIF(LoopControl='Start','Start('+LoopCount+')',IIF(LoopControl='Repeat','Repeat('+LoopCount+')',LoopControl))";


			//** images

			// size in pixels - must be multiple of four
			dc = new DataColumn("SizeWidth" , System.Type.GetType("System.Int16") );
			table.Columns.Add(dc);
			dc = new DataColumn("ImageName" , System.Type.GetType("System.String") );
			table.Columns.Add(dc);

			//** text

			dc = new DataColumn("Text" , System.Type.GetType("System.String") );
			table.Columns.Add(dc);
			dc = new DataColumn("LargeFont" , Type.GetType("System.Boolean") );
			table.Columns.Add(dc);

			dc = new DataColumn("PixelQuality" , Type.GetType("System.Int16") );
			table.Columns.Add(dc);

		}

		private void CreateDataGridTableStyle( DataGrid datagrid , Configuration config )
		{
			DataGridTableStyle tablestyle = new DataGridTableStyle();
			DataView dw = datagrid.DataSource as DataView;
			DataTable table = dw.Table;
			datagrid.TableStyles.Clear();

			// Advanced editing lets the user sort by any column and adds a Seq column; otherwise
			// the view is fixed to Sequence order.
			if( config.AdvancedEditing )
			{
				tablestyle.AllowSorting = true;
				dw.Sort = "";
			}
			else
			{
				tablestyle.AllowSorting = false;
				dw.Sort = "Sequence";
			}

			tablestyle.MappingName = table.TableName;

			DataGridTextBoxColumn col = new DataGridTextBoxColumn();
			InitialiseColumnStyle( col , tablestyle , table.Columns["LoopDisplay"] ); 
			col.HeaderText = "Loop";
			col.Width = 60;
			col = new DataGridTextBoxColumn();
			InitialiseColumnStyle( col , tablestyle , table.Columns["Type"] ); 
			col.Width = 50;
			col = new DataGridTextBoxColumn();
			InitialiseColumnStyle( col , tablestyle , table.Columns["Desc"] ); 
			col.HeaderText = "Description";
			col.Width = 100;

			if( config.AdvancedEditing )
			{
				col = new DataGridTextBoxColumn();
				InitialiseColumnStyle( col , tablestyle , table.Columns["Sequence"] ); 
				col.HeaderText = "Seq";
				col.Width = 50;
			}
			datagrid.TableStyles.Add( tablestyle );
		}

		private void InitialiseColumnStyle( DataGridColumnStyle colstyle , DataGridTableStyle tablestyle , DataColumn col )
		{
			colstyle.MappingName = col.ColumnName;
			colstyle.HeaderText = col.Caption;
			colstyle.Width = 100;
			colstyle.ReadOnly = col.ReadOnly;
			tablestyle.GridColumnStyles.Add( colstyle );
		}

		public DataRow CurrentDataRow()
		{
			DataRowView drv = null;
			try
			{
				// Current throws when the list is empty or no position is set, and a null
				// currencyManager throws too. Any of these leaves drv null, so the method returns
				// null.
				drv = currencyManager.Current as DataRowView;
			}
			catch {}
			
			if( drv != null )
				return drv.Row;
			else
				return null;
		}

		public DisplayElement CurrentDisplayElement()
		{
			DataRow dr = CurrentDataRow();
			if( dr != null )	 
				return ElementList[ dr ];
			else
				return null;
		}

		/// <summary>
		/// Removes the current element from the list and deletes its row from the table; a row with
		/// no matching element is still deleted. A row added since the last save goes at once, a
		/// loaded or saved one stays marked deleted until the next save, so IsChanges sees it.
		/// </summary>
		public void DeleteRow()
		{
			DataRow dr = CurrentDataRow();
			if( dr != null )
			{
				int Ref = GetRefFromRow( dr );
				int index = ElementList.IndexOfKey( Ref.ToString() );

				if( index > -1 )
					ElementList.RemoveAt( index );

				dr.Delete();
			}
		}

		public void InitialiseCurrencyPosition( DisplayElement de )
		{
			// Searches the view, which may be sorted differently from the table, for the row with
			// the element's ID. If no row matches, the position stays as it was.
			DataView dv = (DataView)fcurrencyManager.List;

			int ID = de.ID;
			for( int t = 0 ; t < dv.Count ; t++ )
				if( ID == GetRefFromRow( dv[t].Row ) )
				{
					fcurrencyManager.Position = t;
					break;
				}	
		}

		protected DisplayElement CloneDisplayElement( DisplayElement original , string ElementType )
		{
			DisplayElement newElement = null;

			// Matches on the type strings 'Image', 'Text', 'Movie' and 'Animated', and any other
			// string gives null. With an original, the new element copies its location, sequence,
			// delay, clear and loop settings. If the original is the same kind, it also copies the
			// font or the width and pixel quality, but starts with empty text or an empty file
			// name. Each new element takes a fresh ID from the counter.
			if( ElementType == DisplayElementStillImage.ElementType )
				if( original != null )
					newElement = new DisplayElementStillImage( original );
				else
					newElement = new DisplayElementStillImage();
			else
				if( ElementType == DisplayElementText.ElementType )
				if( original != null )
					newElement = new DisplayElementText( original );
				else
					newElement = new DisplayElementText();
			else
				if( ElementType == DisplayElementMovie.ElementType )
				if( original != null )
					newElement = new DisplayElementMovie( original );
				else
					newElement = new DisplayElementMovie();
			else
				if( ElementType == DisplayElementAnimatedGIF.ElementType )
				if( original != null )
					newElement = new DisplayElementAnimatedGIF( original );
				else
					newElement = new DisplayElementAnimatedGIF();

			return newElement;
		}

		public DisplayElement CreateNewDisplayElement( string ElementType )
		{
			// With no current row the new element is a default one with Sequence 0.
			DisplayElement ced = CurrentDisplayElement();
			DisplayElement newde = CloneDisplayElement( ced , ElementType );
			InsertDisplayElement( newde );

			return newde;
		}

		private void InsertDisplayElement( DisplayElement de )
		{
			// Places the new element right after the one it was cloned from. With the current
			// element at Sequence 3, the new one gets 4 and every element already above 3 moves up
			// by one, with its row updated to match; the current element keeps 3.
			int Seq = de.Sequence++;
			for( int t = 0 ; t < ElementList.Count ; t++ )
			{				
				DisplayElement other = (DisplayElement)ElementList.GetByIndex( t );
				if( other.Sequence > Seq )
				{
					other.Sequence++;
					other.FillRowFromDisplayElement();
				}
			}
	
			ElementList.Add( de );

			DataRow newrow = ElementTable.NewRow();
			de.datarow = newrow;
			de.FillRowFromDisplayElement();
			ElementTable.Rows.Add( newrow );
			// Moves the grid selection onto the new row; this needs the currency manager to be
			// set.
			InitialiseCurrencyPosition( de );
		}

		public DisplayElement FindElementFromRow( DataRow dr )
		{
			return ElementList[ dr ];
		}

	}
}
