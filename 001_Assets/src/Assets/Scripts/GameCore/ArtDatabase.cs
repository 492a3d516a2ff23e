using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The art of the game: each picture (ArtData, by name) and each framing of one (FramingData, by GUID: the part of
	/// the picture that a card, portrait or deck shows). Read from Resources/GameData/ArtDb.json.
	/// </summary>
	[Serializable]
	public class ArtDatabase : MTSingleton<ArtDatabase>, ISingleton
	{
		[NonSerialized][OmitFromChecksum]
		private const string filename = "ArtDb";

		public List<FramingData> framings = new List<FramingData>();
		public List<ArtData> arts = new List<ArtData>();

		[NonSerialized][OmitFromChecksum]
		public uint checksum;
		[NonSerialized][OmitFromChecksum]
		public Dictionary<GUID, FramingData> FramingByGuid = new Dictionary<GUID, FramingData>();
		[NonSerialized][OmitFromChecksum]
		private Dictionary<string, ArtData> artByName = new Dictionary<string, ArtData>();

		public ISingleton Init()
		{
			var db = Json.FromJsonResouceFile<ArtDatabase>(filename);
			if (!XDebug.Verify(db != null, "ArtDatabase: {0} did not load", filename))
			{
				return new ArtDatabase();
			}
			db.postSerialize();
			return db;
		}

		private void postSerialize()
		{
			foreach (var framing in framings)
			{
				if (XDebug.Verify(!FramingByGuid.ContainsKey(framing.Guid), "ArtDb: framing {0} twice", framing.Guid))
				{
					FramingByGuid.Add(framing.Guid, framing);
				}
			}
			foreach (var art in arts)
			{
				if (XDebug.Verify(!artByName.ContainsKey(art.name), "ArtDb: art {0} twice", art.name))
				{
					artByName.Add(art.name, art);
				}
			}
			checksum = CRC32.AddObject(this);
			XDebug.Log("ArtDb framings: {0} arts: {1}   crc: {2:x}", framings.Count, arts.Count, checksum);
		}

		public bool ContainsFraming(GUID framing)
		{
			return FramingByGuid.ContainsKey(framing);
		}

		/// <summary>The picture of that name, or null.</summary>
		public ArtData GetArtData(string art)
		{
			ArtData artData;
			if (art == null || !artByName.TryGetValue(art, out artData))
			{
				return null;
			}
			return artData;
		}

		/// <summary>The picture that a framing shows; null (with a warning naming the card) if either is missing.</summary>
		public ArtData GetArtDataFromFraming(GUID framing, string name)
		{
			FramingData framingData;
			ArtData artData = FramingByGuid.TryGetValue(framing, out framingData) ? GetArtData(framingData.art) : null;
			XDebug.VerifyWarn(artData != null, "ArtDatabase: no art for framing {0} of {1}", framing, name);
			return artData;
		}

		/// <summary>True if both framings cut the same picture.</summary>
		public bool CompareSource(GUID framing1, GUID framing2)
		{
			FramingData data1, data2;
			return FramingByGuid.TryGetValue(framing1, out data1) && FramingByGuid.TryGetValue(framing2, out data2) && data1.art == data2.art;
		}

		/// <summary>The file (under the art bundle) of the picture that a framing shows, or null.</summary>
		public string GetFilename(GUID framing)
		{
			FramingData framingData;
			if (!FramingByGuid.TryGetValue(framing, out framingData))
			{
				return null;
			}
			ArtData artData = GetArtData(framingData.art);
			return artData != null && !string.IsNullOrEmpty(artData.file) ? artData.file : framingData.art;
		}

		/// <summary>
		/// The part of the texture that a framing shows, in UV. The ratio is the shown area's height over its width, or
		/// with isInverseAspectRatio false its width over its height. No framing: the whole texture.
		/// </summary>
		public Rect GetUVRect(GUID framing, Texture texture, float ratio = 1.0f, bool isInverseAspectRatio = true)
		{
			FramingData framingData;
			if (texture == null || !FramingByGuid.TryGetValue(framing, out framingData))
			{
				return new Rect(0f, 0f, 1f, 1f);
			}
			float aspectRatio = isInverseAspectRatio ? (ratio > 0.01f ? 1.0f / ratio : 0.0f) : ratio;
			return framingData.GetUVRect(texture, aspectRatio);
		}

		public void GetMaterialOffsetScale(Texture texture, GUID framing, float inverseAspectRatio, out Vector2 offset, out Vector2 scale)
		{
			Rect uv = GetUVRect(framing, texture, inverseAspectRatio);
			offset = new Vector2(uv.x, uv.y);
			scale = new Vector2(uv.width, uv.height);
		}

		/// <summary>Points the material's main texture at the part of the texture that the framing shows.</summary>
		public void SetMaterialOffsetScale(Material material, Texture texture, GUID framing, float inverseAspectRatio)
		{
			Vector2 offset, scale;
			GetMaterialOffsetScale(texture, framing, inverseAspectRatio, out offset, out scale);
			material.mainTextureOffset = offset;
			material.mainTextureScale = scale;
		}

		/// <summary>Sets the material's main texture, then its offset and scale as SetMaterialOffsetScale.</summary>
		public void SetMaterialTextureOffsetScale(Material material, Texture texture, GUID framing, float inverseAspectRatio)
		{
			material.mainTexture = texture;
			SetMaterialOffsetScale(material, texture, framing, inverseAspectRatio);
		}

		/// <summary>As SetMaterialTextureOffsetScale, for the material's texture property of the given id.</summary>
		public void SetMaterialTextureOffsetScale(int textureId, Material material, Texture texture, GUID framing, float inverseAspectRatio)
		{
			Vector2 offset, scale;
			GetMaterialOffsetScale(texture, framing, inverseAspectRatio, out offset, out scale);
			material.SetTexture(textureId, texture);
			material.SetTextureOffset(textureId, offset);
			material.SetTextureScale(textureId, scale);
		}
	}
}
