/*
 * Describes the images for a product color. A ColorViewPath groups a color code and description
 * with its named views. Each ViewPath carries one view's name, size and image path, and compares
 * by value so equal entries match in sets and dictionaries.
 */
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GuestMobileApp.Model
{
	public class ColorViewPath
	{
		public string ColorCode { get; set; }
		public string ColorDescription { get; set; }
		public List<ViewPath> ViewPaths { get; set; }

		/// <summary>
		/// Returns the first view whose name matches exactly, or null when none does; ViewPaths
		/// must be non-null.
		/// </summary>
		public ViewPath GetViewPath(string name)
		{
			return ViewPaths.FirstOrDefault(vp => vp.View == name);
		}

		public ColorViewPath() { }
	}

	public class ViewPath
	{
		public string View { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public string Path { get; set; }

		/// <summary>
		/// Two view paths are equal only when all four fields match; GetHashCode combines the same
		/// four fields so equal objects hash alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			ViewPath vp = obj as ViewPath;
			return (vp != null &&
				View == vp.View &&
				Width == vp.Width &&
				Height == vp.Height &&
				Path == vp.Path);
		}

		public override int GetHashCode()
		{
			int hashCode = -69012081;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(View);
			hashCode = hashCode * -1521134295 + Width.GetHashCode();
			hashCode = hashCode * -1521134295 + Height.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Path);
			return hashCode;
		}
	}
}
