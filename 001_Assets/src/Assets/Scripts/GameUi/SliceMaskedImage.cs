using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>An image whose material masks art through the image's sliced frame: the art texture is set on its material.</summary>
	public class SliceMaskedImage : Image
	{
	}
}
