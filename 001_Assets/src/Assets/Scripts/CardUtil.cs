/*
 * Static helpers that turn card data and art identifiers into textures, materials and sprite
 * layouts for card visuals. Texture loads go through LoadTexture(string), which falls back to a
 * black texture; the GUID overloads first look up a filename in ArtDatabase. The cost-gem and
 * burn-color setup pick sprites, materials and name colors from GameDatabase UI data according to
 * the card's cost, burn color and burn state. Each cardback setup reads default textures, fetches
 * the renderer's current MaterialPropertyBlock, has WriteCardbackPropertyBlock write cardback
 * overrides into it, and then assigns it back, so the shared material asset is left unchanged.
 */
using System;
using System.IO;
using BrisaTec.Util;
using UnityEngine;
using TMPro;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Utility Wrapper for all XD Card Graphics
	/// </summary>
	class CardUtil
	{
		/// <summary>
		/// Asks the TextureManager singleton for the texture. On a null result it logs a warning
		/// and substitutes Texture2D.blackTexture, so this overload returns a black texture rather
		/// than null for a missing file.
		/// </summary>
		public static Texture2D LoadTexture(string name, ArtTextureQuality textureQuality = ArtTextureQuality.Default)
		{
			Texture2D texture = TextureManager.GetOrCreateInstance().LoadTexture(name, textureQuality);
			if (texture == null)
			{
				XDebug.LogWarning("Unable to load art from [{0}]", name);
				texture = Texture2D.blackTexture;
			}
			return texture;
		}

		/// <summary>
		/// An Invalid GUID returns null without a warning, and a GUID with no filename returns null
		/// with one. Otherwise the string overload runs, so a filename whose file cannot be loaded
		/// yields the black texture, not null.
		/// </summary>
		public static Texture2D LoadTexture(GUID framing, ArtTextureQuality textureQuality = ArtTextureQuality.Default)
		{
			if (framing == GUID.Invalid)
			{
				return null;
			}

			string path = ArtDatabase.Instance.GetFilename(framing);
			if (!XDebug.VerifyWarn(!string.IsNullOrEmpty(path)))
			{
				return null;
			}

			return LoadTexture(path, textureQuality);
		}

		/// <summary>
		/// Unlike LoadTexture(GUID), an Invalid GUID raises a verify warning here. The mask is a
		/// separate texture named after the art file with "_mask" appended, so "Art/foo" loads
		/// "Art/foo_mask". It is always loaded at Default quality.
		/// </summary>
		public static Texture2D LoadTextureMask(GUID framing)
		{
			if (!XDebug.VerifyWarn(framing != GUID.Invalid))
			{
				return null;
			}

			string path = ArtDatabase.Instance.GetFilename(framing);
			if (!XDebug.VerifyWarn(!string.IsNullOrEmpty(path)))
			{
				return null;
			}

			path += "_mask";
			return LoadTexture(path, ArtTextureQuality.Default);
		}

		/// <summary>
		/// Loads through AssetBundleLoader instead of TextureManager, so there is no black fallback
		/// and a missing slug returns whatever the loader gives back.
		/// </summary>
		public static Texture2D LoadTextureSlug(string assetPath)
		{
			if (string.IsNullOrEmpty(assetPath))
			{
				return null;
			}

			// If the directory part is "Art/Cards" and the file name is "foo", the result is
			// "Art/Cards/GeneratedSlugs/foo_slug". Backslashes from Path.Combine are turned into
			// forward slashes.
			string generatedAssetPath = Path.Combine(FileSystem.GetDirectoryFromFilePath(assetPath), "GeneratedSlugs", Path.GetFileName(assetPath) + "_slug").Replace('\\', '/');
			Texture2D slugTexture = AssetBundleLoader.Instance.Load<Texture2D>(generatedAssetPath);
			return slugTexture;
		}

		/// <summary>
		/// Non-Power cards first try the generated slug, which is used as it is with zero offset
		/// and unit scale. Power cards, and cards with no generated slug, load the full art file,
		/// and ArtDatabase computes the UV offset and scale for the slug GUID and aspect ratio.
		/// </summary>
		public static void GetSlugTexture(CardData cardData, float inverseAspectRatio, out Texture2D texture, out Vector2 offset, out Vector2 scale)
		{
			string filename = ArtDatabase.Instance.GetFilename(cardData.slug);
			if (cardData.type != CardType.Power)
			{
				texture = LoadTextureSlug(filename);
				if (texture != null)
				{
					offset = Vector2.zero;
					scale = Vector2.one;
					return;
				}
			}
            texture = AssetBundleLoader.Instance.Load<Texture2D>(filename);
            // The texture may be non-null with an invalid slug GUID, or null. In both cases
            // execution falls through to the identity offset and scale below.
            if (texture != null && cardData.slug.IsValid)
			{
				ArtDatabase.Instance.GetMaterialOffsetScale(texture, cardData.slug, inverseAspectRatio, out offset, out scale);
				return;
			}

			offset = Vector2.zero;
			scale = Vector2.one;
		}

		/// <summary>
		/// manaCostSprite is the template for the row of cost symbols. The first symbol reuses it,
		/// and each later symbol is a clone placed beside it. Example: a cost of 2 in color 0 and 1
		/// in color 3 gives three sprites. Index 0 is the template with manaSymbols[0]. Index 1 is
		/// a clone with manaSymbols[0], shifted by one ManaSymbolOffset. Index 2 is a clone with
		/// manaSymbols[3], shifted by two offsets.
		/// </summary>
		public static void SetupColoredCostGems(CardData cardData, SAbilities abilities, SpriteRenderer manaCostSprite)
		{
			if (manaCostSprite == null)
			{
				return;
			}

			//only legacy cards that have {C} symbols in the rules text should have the color bar gemmed up dynamically
			if (!(abilities.GetEffectFlags(cardData) & CardEffectFlag.CastingCostNoGems).HasAnyFlags && cardData.CostsColored)
			{
				MonoBehaviourUtil.SetGameObjectActive(manaCostSprite, true);

				int symbolIndex = 0;
				// i indexes both GetCost and uiData.manaSymbols, so manaSymbols needs at least six
				// entries.
				for (int i = 0; i < 6; i++)
				{
					for (int j = 0; j < cardData.GetCost(i); j++)
					{
						SpriteRenderer symbolSprite;
						if (symbolIndex == 0)
						{
							symbolSprite = manaCostSprite;
							// Runs before this call creates any clones, so it clears sibling
							// objects left from an earlier layout without touching the new ones.
							manaCostSprite.gameObject.DestroySiblings();
						}
						else
						{
							symbolSprite = UnityEngine.Object.Instantiate(manaCostSprite.gameObject).GetComponent<SpriteRenderer>();
							symbolSprite.transform.SetParent(manaCostSprite.transform.parent);
							// Each clone goes right after the template in sibling order, so
							// hierarchy order matches symbol order.
							symbolSprite.transform.SetSiblingIndex(manaCostSprite.transform.GetSiblingIndex() + symbolIndex);
							symbolSprite.transform.localPosition = manaCostSprite.transform.localPosition + new Vector3(symbolIndex * GameDatabase.Instance.uiData.ManaSymbolOffset, 0, 0);
							symbolSprite.transform.localRotation = manaCostSprite.transform.localRotation;
							symbolSprite.transform.localScale = manaCostSprite.transform.localScale;
						}
						symbolSprite.sprite = GameDatabase.Instance.uiData.manaSymbols[i];
						symbolIndex += 1;
					}
				}
			}
			else
			{
				// With no colored gems to show, sibling symbols are removed and the template is
				// hidden.
				manaCostSprite.gameObject.DestroySiblings();
				MonoBehaviourUtil.SetGameObjectActive(manaCostSprite, false);
			}
		}

		/// <summary>
		/// Three visual states follow. Not burnable, or stealth with a hidden identity, is treated
		/// as unburnable. The default BurnState is burnable but not burned. Any other state gets
		/// the burned look. The stripe is chosen separately and tests only for BurnState.Burned, so
		/// a non-default state other than Burned gets the normal stripe here but the burned visuals
		/// below.
		/// </summary>
		public static void SetupBurnColor(CardData carddata, SpriteRenderer cardStripe, SpriteRenderer burnButton, SpriteRenderer burnRing, MeshRenderer blank,
			TextMeshPro nameText, TextMeshPro clearManaText, bool isBurnable, BurnState burnState, bool isFullArt, bool isPhantom, bool hasStealthAndIdentityHidden)
		{
			// Every branch may assign the blank's material, so a null blank stops the method
			// before any change is made.
			if (!XDebug.Verify(blank != null))
			{
				return;
			}

			Color nameColor = GameDatabase.UiData.DefaultCardNameColor;
			Color burntNameColor = GameDatabase.UiData.BurntCardNameColor;
			Color nameColorPhantom = GameDatabase.UiData.CardNameColorPhantom;
			Color burntNameColorPhantom = GameDatabase.UiData.CardNameColorPhantomBurnt;

			// Card Stripe 
			if (cardStripe != null)
			{
				if (burnState == BurnState.Burned)
				{
					// A burned card keeps its burnt stripe even when the card is also unburnable
					// or hidden.
					cardStripe.sprite = GameDatabase.UiData.CardStripesBurnt[(int)carddata.burn];
				}
				else
				{
					if ((isBurnable == false) || hasStealthAndIdentityHidden)
					{
						cardStripe.sprite = GameDatabase.UiData.CardStripeUnburnable;
					}
					else
					{
						cardStripe.sprite = GameDatabase.UiData.CardStripes[(int)carddata.burn];
					}
				}
			}

			// Burn Button
			if (burnButton != null)
			{
				// The burn button starts hidden. Only the burned branch, with a non-null gem,
				// shows it again. The other branches set its sprite while it stays hidden.
				MonoBehaviourUtil.SetGameObjectActive(burnButton, false);
			}

			if ((isBurnable == false) || hasStealthAndIdentityHidden)
			{
				// unburnable card
				if ((carddata.type != CardType.Wild) && (carddata.type != CardType.Event))
				{
					if (burnButton != null)
					{
						burnButton.sprite = GameDatabase.UiData.UnburnableCardSymbol;
					}

					if (!isFullArt)
					{
						// Index 6 is the unburnable blank. Burnable cards index CardBlankMaterials
						// by their burn value, so the array must cover every burn value and index
						// 6.
						blank.sharedMaterial = GameDatabase.UiData.CardBlankMaterials[6];
					}

					if (nameText != null)
					{
						nameText.color = isPhantom ? nameColorPhantom : nameColor;
					}

					if (clearManaText != null)
					{
						MonoBehaviourUtil.SetGameObjectActive(clearManaText, true);
					}
				}
				else
				{
					if (nameText != null)
					{
						nameText.color = nameColor;
					}

					if (clearManaText != null)
					{
						MonoBehaviourUtil.SetGameObjectActive(clearManaText, false);
					}
				}

				if (burnRing != null)
				{
					MonoBehaviourUtil.SetGameObjectActive(burnRing, true);
					burnRing.sprite = GameDatabase.UiData.BurnCircleUnburnable;
					burnRing.color = Color.white;
				}
			}
			else if (burnState == default(BurnState))
			{
				// burnable card
				if (burnButton != null)
				{
					burnButton.sprite = GameDatabase.UiData.manaSymbols[(int)carddata.burn];
				}

				// Full-art cards keep their own material, so the blank is only swapped on framed
				// cards.
				if (!isFullArt)
				{
					blank.sharedMaterial = GameDatabase.UiData.CardBlankMaterials[(int)carddata.burn];
				}

				if (nameText != null)
				{
					nameText.color = isPhantom ? nameColorPhantom : nameColor;
				}

				if (clearManaText != null)
				{
					MonoBehaviourUtil.SetGameObjectActive(clearManaText, true);
				}

				if (burnRing != null)
				{
					MonoBehaviourUtil.SetGameObjectActive(burnRing, true);
					burnRing.sprite = GameDatabase.UiData.BurnCircleBurnable[(int)carddata.burn];
					burnRing.color = Color.white;
				}
			}
			else
			{
				// burned card
				Sprite burnGem = GameDatabase.UiData.burnedGems[(int)carddata.burn];
				if (burnButton != null)
				{
					// A null entry in burnedGems leaves the burn button hidden for that burn
					// color.
					if (burnGem != null)
					{
						MonoBehaviourUtil.SetGameObjectActive(burnButton, true);
						burnButton.sprite = burnGem;
					}
					else
					{
						MonoBehaviourUtil.SetGameObjectActive(burnButton, false);
					}
				}

				if (!isFullArt)
				{
					blank.sharedMaterial = GameDatabase.Instance.prefabs.BurntCardMaterial;
				}

				if (nameText != null)
				{
					nameText.color = isPhantom ? burntNameColorPhantom : burntNameColor;
				}

				if (clearManaText != null)
				{
					MonoBehaviourUtil.SetGameObjectActive(clearManaText, true);
				}

				if (burnRing != null)
				{
					MonoBehaviourUtil.SetGameObjectActive(burnRing, true);
					burnRing.sprite = GameDatabase.UiData.BurnCircleBurnt;
					burnRing.color = Color.white;
				}
			}
		}

		/// <summary>
		/// Shader property IDs are resolved once and shared by every cardback call instead of
		/// looking up strings each time.
		/// </summary>
		public static readonly int CardBackTexId = Shader.PropertyToID("_CardBackTex");
		public static readonly int CardBackColor0Id = Shader.PropertyToID("_CardBackColor0");
		public static readonly int CardBackTintTexId = Shader.PropertyToID("_CardBackTintTex");
		public static readonly int CardBackColor1Id = Shader.PropertyToID("_CardBackColor1");
		public static readonly int CardBackColor2Id = Shader.PropertyToID("_CardBackColor2");
		public static readonly int CardTrimTexId = Shader.PropertyToID("_CardTrimTex");
		public static readonly int CardTrimColor0Id = Shader.PropertyToID("_CardTrimColor0");
		public static readonly int CardTrimTintTexId = Shader.PropertyToID("_CardTrimTintTex");
		public static readonly int CardTrimColor1Id = Shader.PropertyToID("_CardTrimColor1");
		public static readonly int CardTrimColor2Id = Shader.PropertyToID("_CardTrimColor2");

		/// <summary>
		/// Background and trim are handled the same way, each on its own. For a valid GUID, the
		/// layer's base texture and color 0 are written. The tint texture comes from TintFile, or
		/// from the supplied default when TintFile is empty. The tint texture and colors 1 and 2
		/// are written only when that tint is non-null. If the cardback record is missing, that
		/// layer is not written at all. For an Invalid GUID, only the default base texture is set,
		/// and any tint values already in the block stay.
		/// </summary>
		public static void WriteCardbackPropertyBlock(DeckCardback cardback, MaterialPropertyBlock materialPropertyBlock, Texture defaultBackground, Texture defaultBackgroundTint, Texture defaultTrim, Texture defaultTrimTint)
		{
			// Write to the material property block the cardback
			if (cardback.CardbackBackground != GUID.Invalid)
			{
				CardbackData cardBackData = WorldDatabase.Instance.GetCardbacks().Get(cardback.CardbackBackground);
				if (XDebug.Verify(cardBackData != null))
				{
					Texture2D backTex = LoadTexture(cardBackData.File, ArtTextureQuality.Default);
					materialPropertyBlock.SetTexture(CardBackTexId, backTex);
					materialPropertyBlock.SetColor(CardBackColor0Id, XColor.FromRgba(cardBackData.TintColor0));
					Texture backTexTint = defaultBackgroundTint;
					if (!string.IsNullOrEmpty(cardBackData.TintFile))
					{
						backTexTint = LoadTexture(cardBackData.TintFile, ArtTextureQuality.Default);
					}
					if (backTexTint != null)
					{
						materialPropertyBlock.SetTexture(CardBackTintTexId, backTexTint);
						materialPropertyBlock.SetColor(CardBackColor1Id, XColor.FromRgba(cardBackData.TintColor1));
						materialPropertyBlock.SetColor(CardBackColor2Id, XColor.FromRgba(cardBackData.TintColor2));
					}
				}
			}
			else
			{
				materialPropertyBlock.SetTexture(CardBackTexId, defaultBackground);
			}

			if (cardback.CardbackTrim != GUID.Invalid)
			{
				CardbackData cardTrimData = WorldDatabase.Instance.GetCardbacks().Get(cardback.CardbackTrim);
				if (XDebug.Verify(cardTrimData != null))
				{
					Texture2D trimTex = LoadTexture(cardTrimData.File, ArtTextureQuality.Default);
					materialPropertyBlock.SetTexture(CardTrimTexId, trimTex);
					materialPropertyBlock.SetColor(CardTrimColor0Id, XColor.FromRgba(cardTrimData.TintColor0));
					Texture trimTexTint = defaultTrimTint;
					if (!string.IsNullOrEmpty(cardTrimData.TintFile))
					{
						trimTexTint = LoadTexture(cardTrimData.TintFile, ArtTextureQuality.Default);
					}
					if (trimTexTint != null)
					{
						materialPropertyBlock.SetTexture(CardTrimTintTexId, trimTexTint);
						materialPropertyBlock.SetColor(CardTrimColor1Id, XColor.FromRgba(cardTrimData.TintColor1));
						materialPropertyBlock.SetColor(CardTrimColor2Id, XColor.FromRgba(cardTrimData.TintColor2));
					}
				}
			}
			else
			{
				materialPropertyBlock.SetTexture(CardTrimTexId, defaultTrim);
			}
		}

		public static void SetupCardback(DeckCardback cardback, Renderer renderer)
		{
			// Grab defaults from the material
			Texture cardbackTex = renderer.sharedMaterial.GetTexture(CardBackTexId);
			Texture cardbackTintTex = renderer.sharedMaterial.GetTexture(CardBackTintTexId);
			Texture cardtrimTex = renderer.sharedMaterial.GetTexture(CardTrimTexId);
			Texture cardtrimTintTex = renderer.sharedMaterial.GetTexture(CardTrimTintTexId);

			// Take out the current property blocks
			MaterialPropertyBlock materialPropertyBlock = TempObject.MaterialPropertyBlock;
			// The existing block is read first so that other per-renderer properties survive the
			// SetPropertyBlock call below.
			renderer.GetPropertyBlock(materialPropertyBlock);

			WriteCardbackPropertyBlock(cardback, materialPropertyBlock, cardbackTex, cardbackTintTex, cardtrimTex, cardtrimTintTex);

			// Put the material property block back
			renderer.SetPropertyBlock(materialPropertyBlock);
		}

		/// <summary>
		/// A 2x2 fully transparent ARGB32 texture without mipmaps, created on first use and cached.
		/// The Unity null check also recreates it if the cached texture was destroyed. Apply
		/// uploads the pixels so the GPU copy matches.
		/// </summary>
		private static Texture2D _clearTexture;
		public static Texture2D clearTexture
		{
			get
			{
				if (_clearTexture == null)
				{
					_clearTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
					_clearTexture.SetPixel(0, 0, Color.clear);
					_clearTexture.SetPixel(1, 0, Color.clear);
					_clearTexture.SetPixel(0, 1, Color.clear);
					_clearTexture.SetPixel(1, 1, Color.clear);
					_clearTexture.Apply();
				}
				return _clearTexture;
			}
		}

		/// <summary>
		/// Same flow as SetupCardback, but the defaults are a black background and the clear trim
		/// texture instead of the material's. A cardback with no parts selected therefore shows
		/// black with no visible trim.
		/// </summary>
		public static void SetupCardbackRewardDisplay(DeckCardback cardback, Renderer renderer)
		{
			// Grab defaults from the material
			Texture cardbackTex = Texture2D.blackTexture;
			Texture cardbackTintTex = renderer.sharedMaterial.GetTexture(CardBackTintTexId);
			Texture cardtrimTex = clearTexture;
			Texture cardtrimTintTex = renderer.sharedMaterial.GetTexture(CardTrimTintTexId);

			// Take out the current property blocks
			MaterialPropertyBlock materialPropertyBlock = TempObject.MaterialPropertyBlock;
			renderer.GetPropertyBlock(materialPropertyBlock);

			WriteCardbackPropertyBlock(cardback, materialPropertyBlock, cardbackTex, cardbackTintTex, cardtrimTex, cardtrimTintTex);

			// Put the material property block back
			renderer.SetPropertyBlock(materialPropertyBlock);
		}


		/// <summary>
		/// materialIndex must be a valid index into sharedMaterials. The property block is read and
		/// written only for that sub-material, so other materials on the renderer are left
		/// unchanged.
		/// </summary>
		public static void SetupCardback(DeckCardback cardback, Renderer renderer, int materialIndex)
		{
			// Grab defaults from the material
			Texture cardbackTex = renderer.sharedMaterials[materialIndex].GetTexture(CardBackTexId);
			Texture cardbackTintTex = renderer.sharedMaterials[materialIndex].GetTexture(CardBackTintTexId);
			Texture cardtrimTex = renderer.sharedMaterials[materialIndex].GetTexture(CardTrimTexId);
			Texture cardtrimTintTex = renderer.sharedMaterials[materialIndex].GetTexture(CardTrimTintTexId);

			// Take out the current property blocks
			MaterialPropertyBlock materialPropertyBlock = TempObject.MaterialPropertyBlock;
			renderer.GetPropertyBlock(materialPropertyBlock, materialIndex);

			WriteCardbackPropertyBlock(cardback, materialPropertyBlock, cardbackTex, cardbackTintTex, cardtrimTex, cardtrimTintTex);

			// Put the material property block back
			renderer.SetPropertyBlock(materialPropertyBlock, materialIndex);
		}

		/// <summary>
		/// Picks one of four UI-data materials from the gray and transparent flags. Returns null
		/// when GameDatabase is not instantiated or when the chosen material is unassigned; the
		/// unassigned case also fails a verify.
		/// </summary>
		public static Material GetMeshArtMaterial(bool grayedOut, bool transparent)
		{
			if (!GameDatabase.IsInstantiated)
			{
				return null;
			}

			if (grayedOut)
			{
				if (transparent)
				{
					if (XDebug.Verify(GameDatabase.Instance.uiData.ArtMaterialGrayTransparent != null))
					{
						return GameDatabase.Instance.uiData.ArtMaterialGrayTransparent;
					}
				}
				else
				{
					if (XDebug.Verify(GameDatabase.Instance.uiData.ArtMaterialGray != null))
					{
						return GameDatabase.Instance.uiData.ArtMaterialGray;
					}
				}
			}
			else
			{
				if (transparent)
				{
					if (XDebug.Verify(GameDatabase.Instance.uiData.ArtMaterialTransparent != null))
					{
						return GameDatabase.Instance.uiData.ArtMaterialTransparent;
					}
				}
				else
				{
					if (XDebug.Verify(GameDatabase.Instance.uiData.ArtMaterial != null))
					{
						return GameDatabase.Instance.uiData.ArtMaterial;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Populate a card art mesh.
		/// </summary>
		public static void SetupMeshArt(MeshRenderer mesh, string textureName, bool grayedOut, bool transparent, ArtTextureQuality textureQuality, float inverseAspectRatio = 1f, string debugSource = "")
		{
			Texture2D art = LoadTexture(textureName, textureQuality);
			if (art == null)
			{
				XDebug.LogWarning("Unable to load art for card: {0}", debugSource);
			}

			// Reading mesh.material gives a per-renderer instance of the assigned material. The
			// previous material is destroyed only when it is a runtime instance, as shown by the "
			// (Instance)" suffix, and differs from the new one. This stops repeated calls from
			// leaking instances without destroying shared material assets.
			Material previousMaterial = mesh.sharedMaterial;
			mesh.material = GetMeshArtMaterial(grayedOut, transparent);
			Material materialInstance = mesh.material;
			if (previousMaterial != null && previousMaterial != materialInstance && previousMaterial.name.EndsWith(" (Instance)"))
			{
				UnityEngine.Object.Destroy(previousMaterial);
			}

			// The string overload has no framing, so GUID.Invalid is passed along with the loaded
			// art.
			ArtDatabase.Instance.SetMaterialTextureOffsetScale(materialInstance, art, GUID.Invalid, inverseAspectRatio);
		}

		/// <summary>
		/// Populate a card art mesh.
		/// </summary>
		public static void SetupMeshArt(Material materialInstance, GUID framing, Texture2D arttex, float inverseAspectRatio = 1f, string debugSource = "")
		{
			// The caller supplies both the material instance and the texture, and the framing GUID
			// is passed through to ArtDatabase instead of Invalid.
			ArtDatabase.Instance.SetMaterialTextureOffsetScale(materialInstance, arttex, framing, inverseAspectRatio);
		}
	}
}
