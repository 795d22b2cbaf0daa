/*
 * Classifies the screen as tall when its height-to-width ratio is above 1.77, and picks a web view
 * layout mode from that result.
 */
using UnityEngine;
	public static class ScreenExt
	{
		public static  bool IsTallScreen()
		{
			
			double height = UnityEngine.Screen.height;
			double width = UnityEngine.Screen.width;
            
			// Both sides are doubles, so this is real division. A 1080x2340 screen gives 2.17 and
			// counts as tall; 1536x2048 gives 1.33 and does not.
			var ratio = height / width;
            return ratio > 1.77; 
		}

		public static UnityWebViewObjectHelper.InnerWebViewMode GetWebViewModeFromResolution()
		{
			if (IsTallScreen()) {
				return UnityWebViewObjectHelper.InnerWebViewMode.Setting36_10or16;
			}else {
				return UnityWebViewObjectHelper.InnerWebViewMode.Sharing4_3;
			}
		}
	}
