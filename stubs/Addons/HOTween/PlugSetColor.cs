// Stand-in for Holoville HOTween's plugins: PlugSetColor (a colour end value) and its base ABSTweenPlugin.
using UnityEngine;
using Holoville.HOTween.Plugins.Core;

namespace Holoville.HOTween.Plugins.Core
{
	public abstract class ABSTweenPlugin
	{
		internal readonly object endValue;

		protected ABSTweenPlugin(object endValue)
		{
			this.endValue = endValue;
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	public class PlugSetColor : ABSTweenPlugin
	{
		public PlugSetColor(Color endValue) : base(endValue)
		{
		}

		// The shader colour src names is "_Color", which is the material's color: the tweened property stays "color".
		public PlugSetColor Property(string propertyName)
		{
			return this;
		}
	}
}
