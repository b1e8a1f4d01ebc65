/*
 * Wraps a PlugInNode for display in lists, where ToString shows the plug-in name, and offers
 * helpers that read its preset names and search or list plug-ins under a root node.
 */
using System;
using System.Collections;

namespace QuanoDor.SoltaDor
{
	public class VegasPlugInNode
	{
		private Sony.Vegas.PlugInNode plugInNode;

		public Sony.Vegas.PlugInNode PlugInNode {
			get {
				return plugInNode;
			}
		}

		public VegasPlugInNode(Sony.Vegas.PlugInNode plugInNode)
		{
			this.plugInNode = plugInNode;
		}

		public override String ToString()
		{
			return plugInNode.Name;
		}

		public String[] GetPresets()
		{
			ArrayList list = new ArrayList();
			foreach (Sony.Vegas.EffectPreset p in plugInNode.Presets)
				list.Add(p.Name);

			return (String[]) list.ToArray(typeof(System.String));
		}

		/// <summary>
		/// Checks each direct child of root by name, then asks that child for a child of that name,
		/// returning the first hit in order, or null.
		/// </summary>
		public static Sony.Vegas.PlugInNode FindPlugIn(String pluginName, Sony.Vegas.PlugInNode root)
		{
			foreach (Sony.Vegas.PlugInNode node in root) {
				if (node.Name.Equals(pluginName))
					return node;
				Sony.Vegas.PlugInNode child = node.GetChildByName(pluginName);
				if (child != null)
					return child;
			}
			return null;
		}

		/// <summary>
		/// Lists only the direct, non-container children of root, each wrapped for display.
		/// </summary>
		public static VegasPlugInNode[] GetPlugIns(Sony.Vegas.PlugInNode root)
		{
			ArrayList list = new ArrayList();

			foreach (Sony.Vegas.PlugInNode p in root)
				if (p.IsContainer == false)
					list.Add(new VegasPlugInNode(p));

			return (VegasPlugInNode[])list.ToArray(typeof(VegasPlugInNode));
		}
	
	}
}
