/*
 * Serves an image from webRootPath/images, trying folders built from the request's UI culture from
 * most to least specific and ending at the images root. A name without an extension gets ".png",
 * and the extension picks the content type.
 */
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Meldevio.AspNet
{
	public static class ControllerExtension
	{
		public static string ImageExtToContentType(string ext)
		{
			// Only "jpg" is remapped; other extensions are appended unchanged, e.g. "png" gives
			// image/png.
			if (ext == "jpg")
				return "image/jpeg";

			return "image/" + ext;
		}

		public static IActionResult GetImage(this ControllerBase controller, string webRootPath, string name)
        {
			string extLower = Path.GetExtension(name).Replace(".", "").ToLowerInvariant();
			if (extLower == "")
			{
				extLower = "png";
				name += ".png";
			}

			// The image can be in folders named after a language
			List<string> folders = controller.Request.HttpContext.Features.Get<IRequestCultureFeature>()
				.RequestCulture.UICulture.ToString().Split('-').ToList();

			// We need a list of all possible file paths from the longest to the shortest
			Stack<string> possiblePaths = new Stack<string>();

			string path = Path.Combine(webRootPath, "images");

			// The image can be the root
			possiblePaths.Push(Path.Combine(path, name));

			// For UI culture "de-CH" the stack holds images/name, images/de/name,
			// images/de/CH/name, so popping tries de/CH first and the root last.
			foreach (var folder in folders)
            {
				path = Path.Combine(path, folder);
				possiblePaths.Push(Path.Combine(path, name));
			}

			// Go from the longest to the shortest
			while (possiblePaths.Count > 0)
			{
				var possiblePath = possiblePaths.Pop();
				if (System.IO.File.Exists(possiblePath))
				{
					// The localized file exists, return it
					return controller.PhysicalFile(possiblePath, ImageExtToContentType(extLower));
				}
			}

			// The localized file doesn't exist, return 404
			return controller.NotFound();
		}
	}
}
