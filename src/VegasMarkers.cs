/*
 * Static helpers that find, create and delete markers in the current project, picking the
 * project's collection for a MarkerType through GetMarkers. Lookups and deletions consider only
 * markers whose IsValid() is true, and positions are compared after wrapping the given timecode in
 * VegasTimecode. Every method reaches the project through VegasInfo.Vegas.
 */
using System;

using QuanoDor.Controls.Diags;

namespace QuanoDor.SoltaDor
{
	public class VegasMarkers
	{

		public VegasMarkers()
		{
		}

		/// <summary>
		/// For command markers the text compared is the command type's string rather than Label;
		/// the first valid match in collection order is returned, or null.
		/// </summary>
		public static Sony.Vegas.Marker FindMarker(Sony.Vegas.MarkerType type, String label)
		{
			Sony.Vegas.Markers markers = GetMarkers(type);

			if (markers != null)
				foreach (Sony.Vegas.Marker marker in markers) {
					String markerLabel;
					if (marker is Sony.Vegas.CommandMarker)
						markerLabel = ((Sony.Vegas.CommandMarker)marker).CommandType.ToString();
					else 
						markerLabel = marker.Label;

					if (marker.IsValid() && markerLabel.Equals(label))
						return marker;
				}

			return null;
		}

		/// <summary>
		/// Returns the first valid marker at exactly that position, or null.
		/// </summary>
		public static Sony.Vegas.Marker FindMarker(Sony.Vegas.MarkerType type, Sony.Vegas.Timecode position)
		{
			Sony.Vegas.Markers markers = GetMarkers(type);

			if (markers != null)
				foreach (Sony.Vegas.Marker marker in markers) {
					if (marker.IsValid() && marker.Position == new VegasTimecode(position)) {
						return marker;
					}
				}
			
			return null;
		}

		/// <summary>
		/// Runs from the last index down so each RemoveAt leaves the indices still to visit
		/// unchanged; invalid markers are left in place.
		/// </summary>
		public static void RemoveAllMarkers(Sony.Vegas.MarkerType type)
		{
			Sony.Vegas.Markers markers = GetMarkers(type);
			if (markers != null)
				for (int i=markers.Count - 1; i >= 0; i--)
					if (markers[i].IsValid())
						markers.RemoveAt(i);
		}
	
		/// <summary>
		/// CDTrack and Region get a fixed length of Timecode(1000). For Command the label becomes
		/// the command type and the marker text is empty. For any other type marker stays null, and
		/// GetMarkers returns null for the same types, so nothing is added and null is returned.
		/// </summary>
		public static Sony.Vegas.Marker CreateMarker(Sony.Vegas.MarkerType type, Sony.Vegas.Timecode position, String label)
		{
			Sony.Vegas.Marker marker = null;

			// Create our new marker
			switch (type) {
				case Sony.Vegas.MarkerType.CDIndex:
					marker = new Sony.Vegas.CDMarker(position,
						label);
					break;
				case Sony.Vegas.MarkerType.CDTrack:
					marker = new Sony.Vegas.CDRegion(position,
						new Sony.Vegas.Timecode(1000),	// 1s
						label);
					break;
				case Sony.Vegas.MarkerType.Command:
					marker = new Sony.Vegas.CommandMarker(position,
						new Sony.Vegas.MarkerCommandType(label), String.Empty);
					break;
				case Sony.Vegas.MarkerType.Normal:
					marker = new Sony.Vegas.Marker(position, label);
					break;
				case Sony.Vegas.MarkerType.Region:
					marker = new Sony.Vegas.Region(position,
						new Sony.Vegas.Timecode(1000),	// 1s
						label);
					break;
			}

			// Add it to the right collection
			Sony.Vegas.Markers markers = GetMarkers(type);
			if (markers != null) {
				markers.Add(marker);
				Tracer.WriteLine("Added " + type + " marker at " + marker.Position 
					+ " with name " + marker.Label);
			}
			return marker;
		}

		public static void DeleteMarker(Sony.Vegas.MarkerType type, Sony.Vegas.Timecode position)
		{
			Sony.Vegas.Markers markers = GetMarkers(type);

			// We can't use a foreach because we're removing items while iterating over the
			// collection.
			for (int i=markers.Count - 1; i >= 0; i--) {
				if (markers[i].IsValid() && markers[i].Position == new VegasTimecode(position)) {
					markers.RemoveAt(i);
				}
			}

		}

		public static void DeleteMarker(Sony.Vegas.MarkerType type, String label)
		{
			Sony.Vegas.Markers markers = GetMarkers(type);

			// We can't use a foreach because we're removing items while iterating over the
			// collection.
			for (int i=markers.Count - 1; i >= 0; i--) {
				if (markers[i].IsValid() && markers[i].Label == label) {
					markers.RemoveAt(i);
				}
			}
			
		}

		/// <summary>
		/// An exception from Remove is logged and swallowed.
		/// </summary>
		public static void DeleteMarker(Sony.Vegas.MarkerType type, Sony.Vegas.Marker marker)
		{
			Sony.Vegas.Markers markers = GetMarkers(type);
			try {
				markers.Remove(marker);
			} catch (Exception e) {
				Tracer.WriteLine("Exception removing marker: " + e.Message);
			}
		}

		/// <summary>
		/// Maps each of the five handled types to its project collection; any other value yields
		/// null.
		/// </summary>
		private static Sony.Vegas.Markers GetMarkers(Sony.Vegas.MarkerType type)
		{
			Sony.Vegas.Markers markers = null;
			switch (type) {
				case Sony.Vegas.MarkerType.CDIndex:
					markers = VegasInfo.Vegas.Project.CDIndices;
					break;
				case Sony.Vegas.MarkerType.CDTrack:
					markers = VegasInfo.Vegas.Project.CDTracks;
					break;
				case Sony.Vegas.MarkerType.Command:
					markers = VegasInfo.Vegas.Project.CommandMarkers;
					break;
				case Sony.Vegas.MarkerType.Normal:
					markers = VegasInfo.Vegas.Project.Markers;
					break;
				case Sony.Vegas.MarkerType.Region:
					markers = VegasInfo.Vegas.Project.Regions;
					break;
			}
			return markers;
		}

	}
}
