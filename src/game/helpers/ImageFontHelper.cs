/*
 * An empty helper: its constructor and EditImageFornFile contain no code.
 */
using Assets.game.logger;
using UnityEngine;

namespace Assets.game.helpers
{
	public class ImageFontHelper
	{
		public ImageFontHelper()
		{

		}

		public static void EditImageFornFile(string path)
		{

		}
	}
}
