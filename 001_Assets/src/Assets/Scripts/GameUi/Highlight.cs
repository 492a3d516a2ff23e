using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A highlight drawn around a board object, with its texture.</summary>
	public class Highlight : MonoBehaviour
	{
		public Renderer Renderer;

		public Texture Texture { get; private set; }

		public void SetTexture(Texture texture)
		{
			Texture = texture;
			if (Renderer != null && Renderer.material != null)
			{
				Renderer.material.mainTexture = texture;
			}
		}
	}
}
