using System;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A place an fx node is put at: the fx source's, the fx target's, or its own root's, plus an offset.</summary>
	[Serializable]
	public class FxPosition
	{
		public enum Type
		{
			FxSource,
			FxTarget,
			FxRoot,
		}

		public Type PositionType;
		public Vector3 Offset;

		public FxPosition(Type positionType)
		{
			PositionType = positionType;
		}

		/// <summary>The world position, rotation (as Euler angles) and scale of the place.</summary>
		public void Resolve(FxRoot fxRoot, out Vector3 pos, out Vector3 euler, out Vector3 sca)
		{
			Quaternion rot;
			FxEntity entity = null;
			if (fxRoot != null && fxRoot.FxParams != null)
			{
				entity = PositionType == Type.FxSource ? fxRoot.FxParams.Source
					: PositionType == Type.FxTarget ? fxRoot.FxParams.Target : null;
			}
			if (entity != null)
			{
				entity.GetPlace(out pos, out rot, out sca);
			}
			else if (fxRoot != null)
			{
				pos = fxRoot.transform.position;
				rot = fxRoot.transform.rotation;
				sca = fxRoot.transform.lossyScale;
			}
			else
			{
				pos = Vector3.zero;
				rot = Quaternion.identity;
				sca = Vector3.one;
			}
			pos += rot * Offset;
			euler = rot.eulerAngles;
		}

		public void ResolveToTransform(FxRoot fxRoot, Transform target)
		{
			Vector3 pos, euler, sca;
			Resolve(fxRoot, out pos, out euler, out sca);
			target.position = pos;
			target.rotation = Quaternion.Euler(euler);
		}
	}
}
