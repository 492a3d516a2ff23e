using UnityEngine;
using Object = UnityEngine.Object;
using Moona;

/// <summary>
/// A Moona audio object (a sound asset set on a component in the editor). The kinds of sound derive from it and
/// play themselves, at a transform or in 2D, giving back the handle of the playing instance.
/// </summary>
public abstract class MObject : Object
{
	public abstract MHandle Play(Transform parent, MInstanceParameters parameters = null);

	public abstract MHandle Play2D();
}
