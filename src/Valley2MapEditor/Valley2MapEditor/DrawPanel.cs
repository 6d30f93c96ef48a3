/*
 * Panel subclass that switches on optimized double buffering for its painting.
 */
using System.Windows.Forms;

namespace MapEditor
{
	public class DrawPanel : Panel
	{
		public DrawPanel()
		{
			this.SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
		}
	}
}
