/*
 * Handles the dashboard page controller's joypad selection, grid snapping of widget rectangles,
 * screen size per orientation, logging start-up and a repeating widget refresh. Snapping first
 * moves a rectangle inside the grid area, then rounds its position to the grid interval measured
 * from the grid centre and its size from zero. Starting logging sets the writer's channels from
 * the gauges, then binds each logged parameter to the instrument value slots that reference it, so
 * InstrumentBindings is indexed like Writer.LogParams. A 50 ms timer kept in overlayPanel drives
 * PeriodicUpdate on the instrument widget views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Graphics;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;
using DrareTo;

// ReSharper disable once CheckNamespace
partial class DashboardActivity : PresenterActivity {
	partial class DashboardPageController : LocationTracker<DashboardFileStore, DashboardActivity>, IJoypadListener {
		/// <summary>
		/// Keeps one joypad selected by clearing the previous one's flag; reselecting the current
		/// joypad does nothing.
		/// </summary>
		void SelectJoypad( DashboardJoypadView joypad ) {
			if( selectedJoypad == joypad )
				return;
			if( selectedJoypad != null )
				selectedJoypad.Selected = false;
			joypad.Selected = true;
			selectedJoypad = joypad;
		}

		Android.Graphics.Rect SnapToGrid( Android.Graphics.Rect bounds, DashboardGridView grid ) {
			Android.Graphics.Rect screen = GetGridSize();
			var gridBounds = new Android.Graphics.Rect( grid.Left, grid.Top, grid.Right, grid.Bottom );
			// Moves the grid-size rectangle to the grid view's top-left so both rectangles use the
			// same coordinates.
			screen.Offset( gridBounds.Left, gridBounds.Top );
			// A box past the left edge keeps its width and is clipped only on the right, e.g. area
			// 0..100 with bounds -10..30 becomes 0..40.
			if( bounds.Left < screen.Left ) {
				int shift = screen.Left - bounds.Left;
				bounds.Left = screen.Left;
				bounds.Right += shift;
				if( bounds.Right > screen.Right )
					bounds.Right = screen.Right;
			}
			if( bounds.Top < screen.Top ) {
				int overlapTop = screen.Top - bounds.Top;
				bounds.Bottom += overlapTop;
				if( bounds.Bottom > screen.Bottom )
					bounds.Bottom = screen.Bottom;
				bounds.Top = screen.Top;
			}
			// A box past the right edge shifts left, e.g. area 0..100 with bounds 80..130 becomes
			// 50..100, but its left side stops at the grid view's left edge.
			if( bounds.Right > screen.Right ) {
				int overlapRight = bounds.Right - screen.Right;
				bounds.Left -= overlapRight;
				if( bounds.Left < gridBounds.Left )
					bounds.Left = gridBounds.Left;
				bounds.Right = screen.Right;
			}
			if( bounds.Bottom > screen.Bottom ) {
				int overlapBottom = bounds.Bottom - screen.Bottom;
				bounds.Top -= overlapBottom;
				if( bounds.Top < screen.Top )
					bounds.Top = screen.Top;
				bounds.Bottom = screen.Bottom;
			}
			int left = bounds.Left;
			int width = bounds.Width();
			int top = bounds.Top;
			int height = bounds.Height();
			// Position rounds relative to the grid centre, size relative to zero, so a width of
			// half the interval or less becomes 0.
			left = RoundToInterval( left, gridBounds.CenterX(), grid.Interval );
			top = RoundToInterval( top, gridBounds.CenterY(), grid.Interval );
			width = RoundToInterval( width, 0, grid.Interval );
			height = RoundToInterval( height, 0, grid.Interval );
			return new Android.Graphics.Rect( left, top, left + width, top + height );
		}

		/// <summary>
		/// Rounds to the nearest origin + k·interval; exact halves round toward the origin. With
		/// interval 10 and origin 0, 37 gives 40, 35 gives 30, -37 gives -40. An interval of 0
		/// throws DivideByZeroException.
		/// </summary>
		static int RoundToInterval( int value, int origin, int interval ) {
			int half = interval / 2;
			int remainder = ( value - origin ) % interval;
			value -= remainder;
			if( Math.Abs( remainder ) > half )
				value += interval * Math.Sign( remainder );
			return value;
		}

		/// <summary>
		/// GetRealSize reports the current rotation, so sides are swapped as needed: a 1080×2400
		/// display gives 2400×1080 for landscape.
		/// </summary>
		Android.Graphics.Rect GetScreenBounds( XmlDashboardOrientation orientation ) {
			var size = new Point( 0, 0 );
			((Android.App.Activity)base.Activity).WindowManager.DefaultDisplay.GetRealSize( size );
			if( orientation == XmlDashboardOrientation.Landscape ) {
				if( size.X >= size.Y )
					return new Android.Graphics.Rect( 0, 0, size.X, size.Y );
				return new Android.Graphics.Rect( 0, 0, size.Y, size.X );
			}
			if( size.Y >= size.X )
				return new Android.Graphics.Rect( 0, 0, size.X, size.Y );
			return new Android.Graphics.Rect( 0, 0, size.Y, size.X );
		}

		void StartLogging() {
			if( Writer.IsRunning )
				throw new InvalidOperationException( ResourceText.GetString( 852034 ) );
			// Channels are set before the rebuild, which reads Writer.LogParams.
			Writer.Channels = gauges.Select<LogMessage, LogMessage>( ConvertLogParams ).ToArray<LogMessage>();
			RebuildInstrumentBindings();
			base.StartLogging();
		}

		void RebuildInstrumentBindings() {
			// Inverts paramMap; ToDictionary throws if two gauge params map to the same logged
			// param, and the lookup below throws if a logged param has no gauge.
			var gaugeParamsByLogged = paramMap.ToDictionary<KeyValuePair<LogParam, LogParam>, LogParam, LogParam>( entry => entry.Value, entry => entry.Key );
			LogParam[] loggedParams = Writer.LogParams;
			InstrumentBindings = new InstrumentBinding[loggedParams.Length][];
			for( int index = 0; index < InstrumentBindings.Length; index++ ) {
				LogParam loggedParam = loggedParams[index];
				LogParam gaugeParam = gaugeParamsByLogged[loggedParam];
				InstrumentBindings[index] = FindInstrumentBindings( gaugeParam );
			}
		}

		/// <summary>
		/// Rebuilds only while the writer is running.
		/// </summary>
		void RefreshInstrumentBindings() {
			if( Writer.IsRunning )
				RebuildInstrumentBindings();
		}

		/// <summary>
		/// Adds one binding per matching value slot, so an instrument that references the param
		/// twice gets two bindings with different ValueIndex.
		/// </summary>
		InstrumentBinding[] FindInstrumentBindings( LogParam param ) {
			var bindings = new List<InstrumentBinding>();
			foreach( var entry in WidgetEntries ) {
				if( !( entry.WidgetDefinition is XmlDashboardInstrument instrument ) )
					continue;
				XmlLogParamRef[] paramRefs = instrument.ParamRefs;
				for( int valueIndex = 0; valueIndex < paramRefs.Length; valueIndex++ ) {
					XmlLogParamRef paramRef = paramRefs[valueIndex];
					if( paramRef != null && paramRef.MatchesLogParam( param ) ) {
						bindings.Add( new InstrumentBinding() {
							Instrument = instrument,
							InstrumentView = (DashboardInstrumentWidgetView)entry.WidgetView,
							ValueIndex = valueIndex
						} );
					}
				}
			}
			return bindings.ToArray();
		}

		LogParam[] GetInstrumentParams( XmlDashboardInstrument instrument ) {
			var resolved = from paramXml in instrument.ParamRefs select LogParamForDisplay( paramXml );
			// Refs that resolve to null are dropped, so the result can be shorter than ParamRefs.
			return ( from param in resolved where param != null select param ).ToArray<LogParam>();
		}

		LogParam ResolveLogParam( XmlLogParamRef paramRef ) {
			LogParam gaugeParam = DashboardParamHelpers.FindLogParam( gauges, paramRef );
			// Returns null when no gauge matches; otherwise it returns the logged param mapped
			// from the gauge.
			if( gaugeParam == null )
				return null;
			return paramMap[gaugeParam];
		}

		void StartPeriodicUpdates() {
			overlayPanel = HandlerTimer.StartRepeating( TimeSpan.FromMilliseconds( 50.0 ), this.OnPeriodicUpdate );
		}

		void StopPeriodicUpdates() {
			// Throws if called without a prior StartPeriodicUpdates, because overlayPanel is null
			// then.
			overlayPanel.Cancel();
			overlayPanel = null;
		}

		void OnPeriodicUpdate( HandlerTimer timer ) {
			foreach( var entry in WidgetEntries ) {
				var view = entry.WidgetView as DashboardInstrumentWidgetView;
				if( view == null )
					continue;
				view.PeriodicUpdate();
			}
		}
	}
}
