/*
 * Renders a chart of a log file either to a printer or into an on-screen print preview. Print
 * shows the system print dialog, while PrintPreview skips it. Either call builds a fresh chart
 * control inside a Border, lays it out at the page size minus margins, loads the log at the stored
 * file path into it, and starts a one-shot 500 ms DispatcherTimer. The timer tick offsets the
 * chart by the margins in a ContainerVisual. It then either sends the chart to the printer or
 * writes it to an in-memory XPS document shown in a modal preview window. The busy flags, the
 * margins and the current chart control are shared between the starting call and its tick, and a
 * print started with an empty path can push a rebuilt chart into the open preview.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Printing;
using Lansano.Library.Component.LogFile;
using Lansano.Library.Component.ErrorLog;
using Chart2DControl.ViewModels;
using Chart2DControl.Views;
using System.Windows.Threading;

namespace Chart2DControl.Models
{	
	/// <summary>
	/// Settings are exposed only through explicit IPrintManager members, so callers reach them
	/// through the interface; the only public member is the CreateChart overload that takes a log
	/// that is already loaded.
	/// </summary>
	public class PrintManager : IPrintManager
	{
		const double inch = 96.0f;
		/// <summary>
		/// Fallback page sides, used when the print ticket has no media size or the size lacks a
		/// width or height; GetPrintableWidth and GetPrintableHeight assign them to width and
		/// height by orientation.
		/// </summary>
		const double defaultHeight = 1122.51;
		const double defaultWidth = 793.7;

		/// <summary>
		/// Optional owner of the preview window and target of the wait and arrow cursors; every use
		/// checks it for null.
		/// </summary>
		private Window m_parentWindow = null;
		private IErrorLog m_errorLog = null;
		private ILogFile m_logFile = null;
		/// <summary>
		/// On-screen legend whose check box states SimulateCheckBoxes copies to each new chart;
		/// when null, that step is skipped.
		/// </summary>
		private Legend m_legend = null;
		/// <summary>
		/// Eight-entry palette indexed by series number, with Y1 series first and the Y2 series
		/// continuing after them.
		/// </summary>
		private System.Windows.Media.Brush[] m_brushes = null;

		private PrintDialog m_printDialog = null;
		private PrintPreviewWindow m_printPreviewWnd = null;

		/// <summary>
		/// Chart for the current print or first preview page; created on each call, then closed and
		/// cleared by the print timer tick.
		/// </summary>
		private Chart2DControlLib PrintChartControl { get; set; }
		/// <summary>
		/// Chart built when the page settings change while a preview is open; closed and cleared by
		/// the preview timer tick.
		/// </summary>
		private Chart2DControlLib PreviewChartControl { get; set; }
		private Border m_printVisual = null;
		private Border m_previewVisual = null;
		
		private bool m_isSymbol = false;
		private bool m_isEvent = false;
		/// <summary>
		/// Set while a job is waiting for its timer tick; both ticks clear these flags whatever the
		/// outcome.
		/// </summary>
		private bool m_isPrinting = false;
		private bool m_isPrintPreview = false;
		/// <summary>
		/// Page margins used both when the layout size is computed and later when the tick offsets
		/// the visual.
		/// </summary>
		private double m_xMargin = 0;
		private double m_yMargin = 0;
		
		/// <summary>
		/// Kept between calls, so a Print with a null or empty path charts the file that was stored
		/// last.
		/// </summary>
		private string m_filePath = "";
		private bool m_isXGrid = true;
		private bool m_isYGrid = true;

		private double m_printWidth = 0;
		private double m_printHeight = 0;
		
		/// <summary>
		/// Snapshot taken before the print dialog opens; ChangePreviewChart compares the ticket
		/// against it afterwards.
		/// </summary>
		private string m_printerName = "";
		private PageMediaSizeName m_pageSizeName = PageMediaSizeName.Unknown;
		private PageOrientation m_pageOrientation = PageOrientation.Unknown;
		private DispatcherTimer m_printTimer = null;
		private DispatcherTimer m_previewTimer = null;
		private bool m_isZoom = false;
		private ZoomRestoreEntry m_zoom;

		public PrintManager(IErrorLog errorLog)
		{
			m_errorLog = errorLog;

			m_logFile = new LogFile(errorLog);

			// Created once and reused, so ticket changes made in the dialog carry over to later
			// prints and previews.
			m_printDialog = new PrintDialog();
			m_brushes = new System.Windows.Media.Brush[] {
				System.Windows.Media.Brushes.Red,
				System.Windows.Media.Brushes.Green,
				System.Windows.Media.Brushes.Blue,
				System.Windows.Media.Brushes.DarkRed,
				System.Windows.Media.Brushes.Orange,
				System.Windows.Media.Brushes.DarkGreen,
				System.Windows.Media.Brushes.DarkBlue,
				System.Windows.Media.Brushes.DarkGray
			};
		}

		Window IPrintManager.ParentWindow 
		{
			get
			{
				return m_parentWindow;
			}

			set
			{
				m_parentWindow = value;
			}
		}

		Legend IPrintManager.Legend 
		{
			get
			{
				return m_legend;
			}

			set
			{
				m_legend = value;
			}
		}

		bool IPrintManager.IsPrinting
		{
			get
			{
				return m_isPrinting;
			}
		}

		bool IPrintManager.IsXGrid
		{
			get
			{
				return m_isXGrid;
			}

			set
			{
				m_isXGrid = value;
			}
		}

		bool IPrintManager.IsYGrid
		{
			get
			{
				return m_isYGrid;
			}

			set
			{
				m_isYGrid = value;
			}
		}

		bool IPrintManager.IsSymbol 
		{
			get
			{
				return m_isSymbol;
			}

			set
			{
				m_isSymbol = value;
			}
		}

		bool IPrintManager.IsEvent
		{
			get
			{
				return m_isEvent;
			}

			set
			{
				m_isEvent = value;
			}
		}

		double IPrintManager.PrintWidth
		{
			get
			{
				return m_printWidth;
			}

			set
			{
				m_printWidth = value;
			}
		}

		double IPrintManager.PrintHeight 
		{
			get
			{
				return m_printHeight;
			}

			set
			{
				m_printHeight = value;
			}
		}

		/// <summary>
		/// Holds a new Border while a job is being prepared; each timer tick sets it back to null.
		/// </summary>
		Border IPrintManager.PrintVisual
		{
			get
			{
				return m_printVisual;
			}
		}

		void IPrintManager.Print(string filePath)
		{
			Print(filePath);
		}

		void IPrintManager.PrintPreview(string filePath)
		{
			PrintPreview(filePath);
		}

		/// <summary>
		/// When true, CreateChart applies Zoom to each new chart before the refresh.
		/// </summary>
		bool IPrintManager.IsZoom
		{
			get
			{
				return m_isZoom;
			}

			set
			{
				m_isZoom = value;
			}
		}

		ZoomRestoreEntry IPrintManager.Zoom
		{
			get
			{
				return m_zoom;
			}

			set
			{
				m_zoom = value;
			}
		}

		private void Print(string filePath)
		{
			// A print that is still waiting for its tick blocks a new one; the tick clears the
			// flag.
			if (m_isPrinting)
			{
				return;
			}
			try
			{
				m_isPrinting = true;
				// Cleared so the tick prints rather than previews. Only m_isPrinting is checked
				// here, so this also runs while a preview window is open.
				m_isPrintPreview = false;

				if (filePath != null && filePath.Length > 0)
				{
					m_filePath = filePath;
				}

				// Landscape is preset before the dialog opens; the user may change it there.
				m_printDialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;

				double w;
				double h;

				PageOrientation? pageOrientation;

				if (m_printDialog != null && m_printDialog.PrintTicket != null &&
					m_printDialog.PrintTicket.PageMediaSize != null && m_printDialog.PrintQueue != null)
				{
					m_printerName = m_printDialog.PrintQueue.FullName;
					m_pageSizeName = m_printDialog.PrintTicket.PageMediaSize.PageMediaSizeName ?? PageMediaSizeName.Unknown;
					m_pageOrientation = m_printDialog.PrintTicket.PageOrientation ?? PageOrientation.Unknown;
				}

				// Modal; a result of false or null clears the flag and builds nothing.
				bool? result = m_printDialog.ShowDialog();

				if (result == true)
				{
					if (m_parentWindow != null)	m_parentWindow.Cursor = System.Windows.Input.Cursors.Wait;

					PrintChartControl = new Chart2DControlLib(m_errorLog);
					m_printVisual = new Border();
					m_printVisual.Child = PrintChartControl;
	
					m_xMargin = 48;
					m_yMargin = 57.6;

					w = GetPrintableWidth();
					h = GetPrintableHeight();
				
					pageOrientation = m_printDialog.PrintTicket.PageOrientation;

					// Portrait pages use a quarter of the page height as the top and bottom
					// margin. Example with the fallback size: a height of 1122.51 gives m_yMargin
					// 280.63 and a chart height of 561.26.
					if (pageOrientation == PageOrientation.Portrait)
					{
						m_yMargin = h / 4;
					}

					// Landscape example with the fallback size: the width is 1122.51 − 96 =
					// 1026.51 and the height is 793.7 − 115.2 = 678.5.
					w = w - m_xMargin * 2;
					h = h - m_yMargin * 2;
				
					Size windowSize = new Size(w, h);

					// Lays out the Border and chart at the computed size even though they belong
					// to no window.
					m_printVisual.Measure(windowSize);
			
					m_printVisual.Arrange(new Rect(0, 0, windowSize.Width, windowSize.Height));

					CreateChart(PrintChartControl);

					// The actual printing happens on the timer tick, and m_isPrinting stays true
					// until then.
					InitialisePrintTimer();
				}
				else
				{
					m_isPrinting = false;
				}
			}
			catch (Exception e)
			{
				m_isPrinting = false;
				if (m_parentWindow != null) m_parentWindow.Cursor = System.Windows.Input.Cursors.Arrow;
				m_errorLog.Error("Print failed: " + e.Message);
			}

			// Only an empty string leads here, not null. The preview chart is rebuilt only if the
			// ticket's media size name or orientation now differ from the snapshot, and the result
			// appears only while a preview window is showing.
			if (filePath == "")
			{
				ChangePreviewChart();
			}
		}

		/// <summary>
		/// Returns the longer page side in portrait and the shorter one otherwise. For example,
		/// 793.7 by 1122.51 gives 1122.51 in portrait and 793.7 in landscape.
		/// </summary>
		private double GetPrintableHeight()
		{
			double h = defaultHeight;
			double w = defaultWidth;
			
			if (m_printDialog != null && m_printDialog.PrintTicket != null && m_printDialog.PrintTicket.PageMediaSize != null)
			{
				w = m_printDialog.PrintTicket.PageMediaSize.Width ?? defaultWidth;
				h = m_printDialog.PrintTicket.PageMediaSize.Height ?? defaultHeight;

				if (m_printDialog.PrintTicket.PageOrientation == PageOrientation.Portrait)
				{
					h = Math.Max(w, h);
				}
				else
				{
					h = Math.Min(w, h);
				}
			}

			return h;
		}

		/// <summary>
		/// Mirror of GetPrintableHeight: returns the shorter side in portrait and the longer one
		/// otherwise, so the two together give both sides of one page.
		/// </summary>
		private double GetPrintableWidth()
		{
			double h = defaultHeight;
			double w = defaultWidth;
			
			if (m_printDialog != null && m_printDialog.PrintTicket != null && m_printDialog.PrintTicket.PageMediaSize != null)
			{
				w = m_printDialog.PrintTicket.PageMediaSize.Width ?? defaultWidth;
				h = m_printDialog.PrintTicket.PageMediaSize.Height ?? defaultHeight;

				if (m_printDialog.PrintTicket.PageOrientation == PageOrientation.Portrait)
				{
					w = Math.Min(w, h);
				}
				else
				{
					w = Math.Max(w, h);
				}
			}

			return w;
		}

		private void PrintPreview(string filePath)
		{
			// Refused while a print or preview is pending, and also while the modal preview window
			// is still open, because the preview tick resets the flag only after that window
			// closes.
			if (m_isPrinting || m_isPrintPreview)
			{
				return;
			}

			try
			{
				m_printDialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
				
				m_isPrintPreview = true;

				if (m_parentWindow != null) m_parentWindow.Cursor = System.Windows.Input.Cursors.Wait;

				// Unlike Print, this stores the path even when it is null or empty.
				m_filePath = filePath;
				PrintChartControl = new Chart2DControlLib(m_errorLog);
				
				m_printVisual = new Border();
				m_printVisual.Child = PrintChartControl;
				
				PrintHelper.m_printManager = this;

				double w = GetPrintableWidth();
				double h = GetPrintableHeight();
				
				// Rewrites the ticket's media size to the oriented width and height, so the XPS
				// page written later matches the layout size.
				m_printDialog.PrintTicket.PageMediaSize = new System.Printing.PageMediaSize(w, h);
				
				m_xMargin = 48;
				m_yMargin = 57.6;
				
				if (m_printDialog.PrintTicket.PageOrientation == PageOrientation.Portrait)
				{
					m_yMargin = h / 4;
				}
				
				w = w - m_xMargin * 2;
				h = h - m_yMargin * 2;
			
				Size windowSize = new Size(w, h);

				m_printVisual.Measure(windowSize);

				m_printVisual.Arrange(new Rect(0, 0, windowSize.Width, windowSize.Height));

				CreateChart(PrintChartControl);
					
				// Shares the print timer; its tick checks m_isPrintPreview and opens the preview
				// window instead of printing.
				InitialisePrintTimer();
			}
			catch (Exception e)
			{	
				m_isPrintPreview = false;
				if (m_parentWindow != null) m_parentWindow.Cursor = System.Windows.Input.Cursors.Arrow;
				m_errorLog.Error("Print Preview failed: " + e.Message);
			}
		}

		/// <summary>
		/// Rebuilds a second chart with the same sizing as PrintPreview, but only when the ticket's
		/// media size name or orientation no longer match the snapshot taken in Print.
		/// </summary>
		private void ChangePreviewChart()
		{	
			if (m_printDialog.PrintTicket.PageMediaSize == null)
			{
				return;
			}

			if (m_pageSizeName != m_printDialog.PrintTicket.PageMediaSize.PageMediaSizeName ||
				m_pageOrientation != m_printDialog.PrintTicket.PageOrientation)
			{
				// Uses its own control and Border, separate from the print chart, so the print
				// tick's cleanup leaves it alone.
				PreviewChartControl = new Chart2DControlLib(m_errorLog);
				
				m_previewVisual = new Border();
				m_previewVisual.Child = PreviewChartControl;
				
				PrintHelper.m_printManager = this;

				double w = GetPrintableWidth();
				double h = GetPrintableHeight();
				
				m_printDialog.PrintTicket.PageMediaSize = new System.Printing.PageMediaSize(w, h);
				
				m_xMargin = 48;
				m_yMargin = 57.6;
				
				if (m_printDialog.PrintTicket.PageOrientation == PageOrientation.Portrait)
				{
					m_yMargin = h / 4;
				}
				
				w = w - m_xMargin * 2;
				h = h - m_yMargin * 2;
			
				Size windowSize = new Size(w, h);

				m_previewVisual.Measure(windowSize);

				m_previewVisual.Arrange(new Rect(0, 0, windowSize.Width, windowSize.Height));

				CreateChart(PreviewChartControl);

				InitialisePreviewTimer();
			}
		}

		/// <summary>
		/// Writes the visual as one XPS page into a package in memory, shows it in a modal preview
		/// window, and unregisters the packages once the window closes.
		/// </summary>
		private void CreatePreviewWindow(Visual printVisual)
		{
			try
			{
				using (MemoryStream outStream = new MemoryStream())
				{
					using (Package package = Package.Open(outStream, FileMode.Create, FileAccess.ReadWrite))
					{
						string packageUriString = "memorystream://data.xps";
						Uri packageUri = new Uri(packageUriString);
						
						// Registered under this URI so that the XpsDocument below can resolve the
						// package's parts through it.
						PackageStore.AddPackage(packageUri, package);

						XpsDocument xpsDoc = new XpsDocument(package, CompressionOption.Maximum, packageUriString);
						XpsDocumentWriter xdw = XpsDocument.CreateXpsDocumentWriter(xpsDoc);
						xdw.Write(printVisual, m_printDialog.PrintTicket);
						FixedDocumentSequence fds = xpsDoc.GetFixedDocumentSequence();
						// The document sequence is taken before Close; the package itself stays
						// open inside the using block until the window closes.
						xpsDoc.Close();

						System.Windows.Documents.IDocumentPaginatorSource idps = fds;
						m_printPreviewWnd = new PrintPreviewWindow(idps);
						
						m_printPreviewWnd.Owner = m_parentWindow;
						// Blocks until the window closes. Meanwhile m_printPreviewWnd is set, so
						// ChangePreviewWindow can replace the content.
						m_printPreviewWnd.ShowDialog();

						m_printPreviewWnd = null;

						PackageStore.RemovePackage(packageUri);
						// Also removes the package left by ChangePreviewWindow, if there is one.
						PackageStore.RemovePackage(new Uri("memorystream://data2.xps"));
					}
				}
			}
			catch (Exception e)
			{	
				m_errorLog.Error("Failed to create Print Preview window: " + e.Message);
			}
		}

		private void ChangePreviewWindow(Visual previewVisual)
		{	
			// Acts only while the window opened by CreatePreviewWindow is showing.
			if (m_printPreviewWnd == null) 
			{
				return;
			}

			try
			{
				// The stream and package stay open, and the package registered, while the window
				// shows the document; CreatePreviewWindow removes it when the window closes.
				MemoryStream outStream = new MemoryStream();
				Package package = Package.Open(outStream, FileMode.Create, FileAccess.ReadWrite);
				// This URI differs from the one in CreatePreviewWindow because that
				// package is still registered while the preview is open.
				// PackageStore.AddPackage throws if a URI is already registered, so the
				// package of an earlier change is removed first.
				string packageUriString = "memorystream://data2.xps";
				Uri packageUri = new Uri(packageUriString);
				
				PackageStore.RemovePackage(packageUri);
				PackageStore.AddPackage(packageUri, package);

				XpsDocument xpsDoc = new XpsDocument(package, CompressionOption.Maximum, packageUriString);
				XpsDocumentWriter xdw = XpsDocument.CreateXpsDocumentWriter(xpsDoc);

				xdw.Write(previewVisual, m_printDialog.PrintTicket);
				FixedDocumentSequence fds = xpsDoc.GetFixedDocumentSequence();
				xpsDoc.Close();

				System.Windows.Documents.IDocumentPaginatorSource idps = fds;

				// The new document reaches the open window through its DataContext, so no new
				// window is created.
				m_printPreviewWnd.DataContext = idps;
			}
			catch (Exception e)
			{	
				m_errorLog.Error("Failed to create Print Preview window: " + e.Message);
			}
		}


		/// <summary>
		/// Each call creates a new timer and attaches the handler; the tick disables the timer, so
		/// it fires once.
		/// </summary>
		private void InitialisePrintTimer()
		{
			m_printTimer = new DispatcherTimer();
			
			m_printTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
			m_printTimer.Tick += new EventHandler(m_printTimer_Tick);
			m_printTimer.IsEnabled = true;
		}

		private void m_printTimer_Tick(object sender, EventArgs e)
		{	
			m_printTimer.IsEnabled = false;
			
			try
			{
				ContainerVisual root = new ContainerVisual();
				// Wraps the laid-out Border in root and shifts it by the margins before output.
				Visual newVisual = ScaleVisual(PrintChartControl, m_printVisual, root, m_xMargin, m_yMargin);

				if (m_parentWindow != null) m_parentWindow.Cursor = System.Windows.Input.Cursors.Arrow;

				if (m_isPrintPreview)
				{
					CreatePreviewWindow(newVisual);
				}
				else
				{
					// Prints on the printer chosen in the dialog, with this string as the job
					// description.
					m_printDialog.PrintVisual(newVisual, "EasyLog USB");
				}
				
				// Removes the Border from the container once the job has been handed on.
				root.Children.Clear();
				
				if (PrintChartControl != null)
				{	
					PrintChartControl.Close();
					PrintChartControl = null;
				}
			}
			catch (Exception ex)
			{	
				m_errorLog.Error("Failed to print chart: " + ex.Message);
				if (m_parentWindow != null) m_parentWindow.Cursor = System.Windows.Input.Cursors.Arrow;
			}
			// Reset whether or not the job succeeded, so the next Print or PrintPreview is
			// accepted.
			m_printVisual = null;
			m_isPrinting = false;
			m_isPrintPreview = false;
		}

		private void InitialisePreviewTimer()
		{
			m_previewTimer = new DispatcherTimer();
			
			m_previewTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
			m_previewTimer.Tick += new EventHandler(m_previewTimer_Tick);
			m_previewTimer.IsEnabled = true;
		}

		private void m_previewTimer_Tick(object sender, EventArgs e)
		{	
			m_previewTimer.IsEnabled = false;
			
			try
			{
				ContainerVisual root = new ContainerVisual();
				// Same shifting as the print tick, applied to the preview chart and its Border.
				Visual newVisual = ScaleVisual(PreviewChartControl, m_previewVisual, root, m_xMargin, m_yMargin);

				if (m_parentWindow != null) m_parentWindow.Cursor = System.Windows.Input.Cursors.Arrow;

				ChangePreviewWindow(newVisual);
				
				root.Children.Clear();
				
				if (PreviewChartControl != null)
				{	
					PreviewChartControl.Close();
					PreviewChartControl = null;
				}
			}
			catch (Exception ex)
			{	
				m_errorLog.Error("Failed to update Print Preview window: " + ex.Message);
			}
			// Clears the same shared state as the print tick.
			m_printVisual = null;
			m_isPrinting = false;
			m_isPrintPreview = false;
		}

		/// <summary>
		/// Applies a translation only, with no scaling. The x offset is xMargin plus 15, or minus
		/// 15 when the chart has a Y2 grid; for example, xMargin 48 gives 63, or 33 with a Y2 grid.
		/// The y offset is yMargin.
		/// </summary>
		private Visual ScaleVisual(Chart2DControlLib ChartControl, Visual visual, ContainerVisual root, double xMargin, double yMargin)
		{
			double extra = ChartControl.IsY2Grid ? -15 : 15;

			root.Children.Add(visual);
			root.Transform = new MatrixTransform(1, 0, 0, 1, xMargin + extra, yMargin);
			return root;
		}		

		private void CreateChart(Chart2DControlLib ChartControl)
		{
			if (ChartControl != null)
			{
				ChartControl.Close();

				// Loads a fresh LogFile from the stored path each time. If Load returns false, the
				// control stays closed and empty, but the job still goes ahead.
				m_logFile = new LogFile();
				if (m_logFile.Load(m_filePath))
				{
					ChartControl.Open(m_logFile);
					ConfigureChart(ChartControl, m_filePath);
					AddChartData(ChartControl, m_filePath);

					ChartControl.DataCollection.IsSymbols = m_isSymbol;
					ChartControl.DataCollection.IsEvents = m_isEvent;

					if (m_isZoom)
					{
						ChartControl.ApplyZoom(m_zoom);
					}
					
					// A second refresh happens only when a legend state was copied; refreshState
					// is true only if an alarm check box matched.
					ChartControl.Refresh(false);

					bool refreshState = false;
					if (SimulateCheckBoxes(ChartControl, ref refreshState))
					{
						ChartControl.Refresh(refreshState);
					}
				}
			}
		}

		/// <summary>
		/// Sets up a chart control for a log already loaded, as the printout is set up: title,
		/// axes, series and alarms. The caller then sets symbols and events and refreshes it.
		/// </summary>
		public void CreateChart(Chart2DControlLib ChartControl, ILogFile logFile)
		{
			// Replaces the shared log, so the Configure and Add helpers below read this one.
			m_logFile = logFile;
			ChartControl.Open(m_logFile);
			ConfigureChart(ChartControl, m_logFile.FilePath);
			AddChartData(ChartControl, m_logFile.FilePath);
		}

		/// <summary>
		/// Errors are logged and swallowed, so a failure part way through leaves the chart partly
		/// configured and CreateChart carries on.
		/// </summary>
		private void ConfigureChart(Chart2DControlLib ChartControl, string filePath)
		{
			try
			{
				ChartControl.Title = m_logFile.Title;
				ChartControl.IsLegend = true;
				ChartControl.IsShowCheckBoxes = false;

				ChartControl.XLabel = "";
				ChartControl.IsXMajorTickMarks = true;
				ChartControl.XAxisFormat = XAxisFormatEnum.Auto;
			
				ChartControl.IsXGrid = m_isXGrid;
				ChartControl.IsYGrid = m_isYGrid;

				ConfigureY1Axis(ChartControl);
				ConfigureY2Axis(ChartControl);
			}
			catch (Exception ex)
			{
				m_errorLog.Error("Failed to configure log chart: " + ex.Message);
			}
		}

		private void ConfigureY1Axis(Chart2DControlLib ChartControl)
		{
			// Uses the first Y1 column; an empty Y1Positions throws here, and ConfigureChart logs
			// it.
			ChartControl.YLabel = m_logFile.Columns[m_logFile.Y1Positions[0]];

			// Keeps the text between the first '(' and the first ')', so "Temperature (C)" becomes
			// "C". With neither bracket, start is 0 and end is -1, so the label stays whole.
			int start = ChartControl.YLabel.IndexOf("(") + 1;
			int end = ChartControl.YLabel.IndexOf(")");

			if (start != -1 && end != 0 && end > start)
			{
				ChartControl.YLabel = ChartControl.YLabel.Substring(start, end - start);
			}

			ChartControl.SetY1Axis(m_logFile.Y1Min, m_logFile.Y1Max);
			ChartControl.IsYMajorTickMarks = true;
		}

		private void ConfigureY2Axis(Chart2DControlLib ChartControl)
		{
			// The Y2 label and range are set only for logs flagged with a second axis.
			if (m_logFile.IsY2Axis)
			{
				ChartControl.Y2Label = m_logFile.Columns[m_logFile.Y2Positions[0]];

				int start = ChartControl.Y2Label.IndexOf("(") + 1;
				int end = ChartControl.Y2Label.IndexOf(")");

				if (start != -1 && end != 0 && end > start)
				{
					ChartControl.Y2Label = ChartControl.Y2Label.Substring(start, end - start);
				}

				ChartControl.SetY2Axis(m_logFile.Y2Min, m_logFile.Y2Max);
				ChartControl.IsY2MajorTickMarks = true;
			}
		}

		private void AddChartData(Chart2DControlLib ChartControl, string filePath)
		{
			try
			{	
				// RecordCount and the start and end times are set before Initialise and before any
				// series is added.
				ChartControl.RecordCount = m_logFile.RecordCount;
				// Needs at least one record. With an empty log this throws, the message goes to
				// the error log, and no series are added.
				ChartControl.DataCollection.StartTime = m_logFile.Records[0].dt;
				ChartControl.DataCollection.EndTime = m_logFile.Records[m_logFile.RecordCount - 1].dt;
				ChartControl.DataCollection.Initialise(m_logFile.Frequency, m_logFile.RecordCount);

				AddY1DataSeries(ChartControl);
				AddY2DataSeries(ChartControl);
			}
			catch (Exception ex)
			{	
				m_errorLog.Error("Failed to AddChartData: " + ex.Message);
			}
		}

		private void AddY1DataSeries(Chart2DControlLib ChartControl)
		{
			// Event loggers get series plotted against recorded times instead of sample index.
			if (m_logFile.IsEventLogger)
			{
				AddEventY1Plots(ChartControl);
			}
			else
			{
				int colNo = 0;
				foreach (int position in m_logFile.Y1Positions)
				{
					DataSeries2Y dataSeries = new DataSeries2Y();
					// Colours are chosen by series index; series past the eighth would index
					// beyond the palette and throw, which AddChartData logs.
					dataSeries.Symbols.BorderColor = m_brushes[colNo];
					dataSeries.Symbols.SymbolType = LineCharts.Models.Symbols.SymbolTypeEnum.None;
					dataSeries.LineColor = m_brushes[colNo];
					dataSeries.LinePattern = LinePatternEnum.Solid;
					dataSeries.SeriesName = m_logFile.Columns[position];
					
					for (int row = 0; row < m_logFile.RecordCount; row++)
					{
						// x comes from the sample index, so Frequency 10 and row 3 give 30. y
						// comes from the series' slot in y1List, which follows the order of
						// Y1Positions, not the column number.
						double dt = m_logFile.Frequency * row;
						double value = m_logFile.Records[row].y1List[colNo];
						
						dataSeries.LineSeries.Points.Add(new System.Windows.Point(dt, value));
						dataSeries.Events.Add(m_logFile.Records[row].y1Events[colNo]);
					}

					// Post-increment: the test sees the old value, so only the first series gets
					// alarm lines, and colNo then moves on to the next colour and value slot.
					if (colNo++ == 0)
					{
						AddY1Alarms(dataSeries);
					}

					ChartControl.AddDataSeries(dataSeries);
				}
			}
		}

		private void AddEventY1Plots(Chart2DControlLib ChartControl)
		{
			int colNo = 0;
			foreach (int position in m_logFile.Y1Positions)
			{
				EventDataSeries dataSeries = new EventDataSeries();
				dataSeries.Symbols.BorderColor = m_brushes[colNo];
				dataSeries.Symbols.SymbolType = LineCharts.Models.Symbols.SymbolTypeEnum.None;
				dataSeries.LineColor = m_brushes[colNo];
				dataSeries.LinePattern = LinePatternEnum.Solid;
				dataSeries.SeriesName = m_logFile.Columns[position];
				dataSeries.EventType = m_logFile.EventType;

				for (int row = 0; row < m_logFile.RecordCount; row++)
				{
					// x is seconds since the log's start time, so a record taken 90 seconds after
					// StartTime plots at 90.
					TimeSpan ts = m_logFile.Records[row].dt - m_logFile.StartTime;
					double dt = ts.TotalSeconds;

					double value = m_logFile.Records[row].y1List[colNo];

					dataSeries.LineSeries.Points.Add(new System.Windows.Point(dt, value));
					dataSeries.AddEventTime(m_logFile.Records[row].dt);
				}

				if (colNo++ == 0)
				{
					// AddY1Alarms takes a DataSeries2Y, so an EventDataSeries is accepted as one
					// here.
					AddY1Alarms(dataSeries);
				}

				ChartControl.AddDataSeries(dataSeries);
			}
		}

		private void AddY2DataSeries(Chart2DControlLib ChartControl)
		{	
			int colNo = 0;
			// Y2 colours continue after the Y1 ones: with two Y1 series, the Y2 series use palette
			// entries 2 and 3 (Blue and DarkRed).
			int colourNo = m_logFile.Y1Positions.Count;

			foreach (int position in m_logFile.Y2Positions)
			{
				DataSeries2Y dataSeries = new DataSeries2Y();
				dataSeries.IsY2Data = true;
				dataSeries.Symbols.BorderColor = m_brushes[colourNo];
				dataSeries.Symbols.SymbolType = LineCharts.Models.Symbols.SymbolTypeEnum.None;
				dataSeries.LineColor = m_brushes[colourNo];
				dataSeries.LinePattern = LinePatternEnum.Solid;
				dataSeries.SeriesName = m_logFile.Columns[position];
					
				for (int row = 0; row < m_logFile.RecordCount; row++)
				{
					double dt = m_logFile.Frequency * row;
					// y2List is indexed by the series' order among the Y2 columns, just as y1List
					// is for Y1.
					double value = m_logFile.Records[row].y2List[colNo];

					dataSeries.Events.Add(m_logFile.Records[row].y2Events[colNo]);
					dataSeries.LineSeries.Points.Add(new System.Windows.Point(dt, value));
				}

				if (colNo++ == 0)
				{
					AddY2Alarms(dataSeries);
				}
				colourNo++;

				ChartControl.AddDataSeries(dataSeries);
			}
		}

		/// <summary>
		/// Each alarm line is enabled only when its name is non-empty. The first pair uses the
		/// series' line colour; the second pair is drawn in fixed green.
		/// </summary>
		private void AddY1Alarms(DataSeries2Y ds)
		{
			if (m_logFile.Y1LowAlarmName.Length > 0)
			{
				ds.IsLowAlarm = true;
				ds.LowAlarmName = m_logFile.Y1LowAlarmName;
				ds.LowAlarm = m_logFile.Y1LowAlarm;
				ds.LowAlarmColor = ds.LineColor;
				ds.LowAlarmPattern = LinePatternEnum.Dash;
			}

			if (m_logFile.Y1HighAlarmName.Length > 0)
			{
				ds.IsHighAlarm = true;
				ds.HighAlarmName = m_logFile.Y1HighAlarmName;
				ds.HighAlarm = m_logFile.Y1HighAlarm;
				ds.HighAlarmColor = ds.LineColor;
				ds.HighAlarmPattern = LinePatternEnum.DashDot;
			}

			if (m_logFile.Y1LowAlarmName2.Length > 0)
			{
				ds.IsLowAlarm2 = true;
				ds.LowAlarmName2 = m_logFile.Y1LowAlarmName2;
				ds.LowAlarm2 = m_logFile.Y1LowAlarm2;
				ds.LowAlarmColor2 = System.Windows.Media.Brushes.Green;
				ds.LowAlarmPattern2 = LinePatternEnum.Dash2;
			}

			if (m_logFile.Y1HighAlarmName2.Length > 0)
			{
				ds.IsHighAlarm2 = true;
				ds.HighAlarmName2 = m_logFile.Y1HighAlarmName2;
				ds.HighAlarm2 = m_logFile.Y1HighAlarm2;
				ds.HighAlarmColor2 = System.Windows.Media.Brushes.Green;
				ds.HighAlarmPattern2 = LinePatternEnum.DashDot2;
			}
		}

		private void AddY2Alarms(DataSeries2Y ds)
		{
			if (m_logFile.Y2LowAlarmName.Length > 0)
			{
				ds.IsY2LowAlarm = true;
				ds.Y2LowAlarmName = m_logFile.Y2LowAlarmName;
				ds.Y2LowAlarm = m_logFile.Y2LowAlarm;
				ds.Y2LowAlarmColor = ds.LineColor;
				ds.Y2LowAlarmPattern = LinePatternEnum.Dash;
			}

			if (m_logFile.Y2HighAlarmName.Length > 0)
			{
				ds.IsY2HighAlarm = true;
				ds.Y2HighAlarmName = m_logFile.Y2HighAlarmName;
				ds.Y2HighAlarm = m_logFile.Y2HighAlarm;
				ds.Y2HighAlarmColor = ds.LineColor;
				ds.Y2HighAlarmPattern = LinePatternEnum.DashDot;
			}

			if (m_logFile.Y2LowAlarmName2.Length > 0)
			{
				ds.IsY2LowAlarm2 = true;
				ds.Y2LowAlarmName2 = m_logFile.Y2LowAlarmName2;
				ds.Y2LowAlarm2 = m_logFile.Y2LowAlarm2;
				// Second-level Y2 alarms are drawn in fixed DarkRed rather than the series colour.
				ds.Y2LowAlarmColor2 = System.Windows.Media.Brushes.DarkRed;
				ds.Y2LowAlarmPattern2 = LinePatternEnum.Dash2;
			}

			if (m_logFile.Y2HighAlarmName2.Length > 0)
			{
				ds.IsY2HighAlarm2 = true;
				ds.Y2HighAlarmName2 = m_logFile.Y2HighAlarmName2;
				ds.Y2HighAlarm2 = m_logFile.Y2HighAlarm2;
				ds.Y2HighAlarmColor2 = System.Windows.Media.Brushes.DarkRed;
				ds.Y2HighAlarmPattern2 = LinePatternEnum.DashDot2;
			}
		}

		/// <summary>
		/// Copies the on-screen legend's check box states to the new chart's legend. Series boxes
		/// are matched by series name, alarm boxes by alarm kind. Returns whether anything was
		/// copied.
		/// </summary>
		private bool SimulateCheckBoxes(Chart2DControlLib ChartControl, ref bool refreshState)
		{	
			bool hasChanged = false;

			if (m_legend != null)
			{
				Legend dst = ChartControl.Legend;
				foreach (CheckBox fromCb in m_legend.CheckBoxes)
				{
					DataSeries2Y from = fromCb.Tag as DataSeries2Y;
					if (from != null)
					{
						foreach (System.Windows.Controls.CheckBox toCb2 in dst.CheckBoxes)
						{
							CheckBox toCb = toCb2 as CheckBox;
							DataSeries2Y to = toCb.Tag as DataSeries2Y;
							if (to != null)
							{
								if (to.SeriesName == from.SeriesName)
								{
									// The first series with the same name takes the state, and the
									// inner loop stops there.
									to.Visible = fromCb.IsChecked.Value;
									hasChanged = true;
									break;
								}
							}
						}
					}
					else
					{
						AlarmTag fromAlarmTag = fromCb.Tag as AlarmTag;
						foreach (System.Windows.Controls.CheckBox toCb2 in dst.CheckBoxes)
						{
							CheckBox toCb = toCb2 as CheckBox;
							AlarmTag toAlarmTag = toCb.Tag as AlarmTag;
							if (toAlarmTag != null)
							{
								// Alarm boxes match on the alarm kind alone, so the first alarm
								// box of that kind in the new legend takes the state.
								if (toAlarmTag.ae == fromAlarmTag.ae)
								{
									// Alarm changes ask for Refresh(true); copying series
									// visibility alone leaves refreshState false.
									refreshState = true;
									hasChanged = true;
									switch (toAlarmTag.ae)
									{
										case AlarmVisibleEvent.YLow:
											toAlarmTag.ds.IsLowAlarmVisible = fromCb.IsChecked.Value;
											break;
										case AlarmVisibleEvent.YHigh:
											toAlarmTag.ds.IsHighAlarmVisible = fromCb.IsChecked.Value;
											break;
										case AlarmVisibleEvent.Y2Low:
											toAlarmTag.ds.IsY2LowAlarmVisible = fromCb.IsChecked.Value;
											break;
										case AlarmVisibleEvent.Y2HIgh:
											toAlarmTag.ds.IsY2HighAlarmVisible = fromCb.IsChecked.Value;
											break;
										case AlarmVisibleEvent.YLow2:
											toAlarmTag.ds.IsLowAlarmVisible2 = fromCb.IsChecked.Value;
											break;
										case AlarmVisibleEvent.YHigh2:
											toAlarmTag.ds.IsHighAlarmVisible2 = fromCb.IsChecked.Value;
											break;
										case AlarmVisibleEvent.Y2Low2:
											toAlarmTag.ds.IsY2LowAlarmVisible2 = fromCb.IsChecked.Value;
											break;
										case AlarmVisibleEvent.Y2High2:
											toAlarmTag.ds.IsY2HighAlarmVisible2 = fromCb.IsChecked.Value;
											break;
									}
									break;
								}
							}
						}
					}
				}
			}

			return hasChanged;
		}
	}
}
