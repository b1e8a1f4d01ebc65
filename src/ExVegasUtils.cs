/*
 * Declares flag and plain enums for selection scopes, render event kinds and job-add outcomes,
 * plus two event handler delegate signatures carrying their matching argument types.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Sony.Vegas;

namespace QuanoDor.SoltaDor {
	#region Enums

	[Flags()]
	public enum SelectionOptions : int {
		Project = 0x1,
		Selection = 0x2,
		Regions = 0x4,
		Markers = 0x8,
		MarkerPairs = 0x10,
		Events = 0x20,
		CDMarkers = 0x40,
		CDRegions = 0x80,
		CommandMarkers = 0x100,
		/// <summary>
		/// 0xFFEF sets every bit up to 0x8000 except 0x10, so All covers each named option but
		/// MarkerPairs.
		/// </summary>
		All = 0xFFEF
	}

	public enum VegasSelectionType {
		EntireProject,
		TimeSelection,
		Region,
		Marker,
		Event,
		CDMarker,
		CDRegion,
		CommandMarker
	}

	public enum RenderEventType {
		Starting,
		Rendering,
		Finished,
		Error,
		OutputFile,
		QueueStatus,
		Info,
		OfflineMedia,
		Unknown
	}

	public enum JobAddedAction { 
		Added, 
		GroupAdded, 
		GroupAborted 
	}

	#endregion


	#region Delegates

	public delegate void JobAddedEventHandler(object sender, JobAddedEventArgs e);
	public delegate void RenderEventHandler(object sender, RenderEventArgs e);

	#endregion

	
}
