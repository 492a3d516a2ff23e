/*
 * Zooms a card's art into a full-screen gallery view in front of an overlay camera and later flies
 * it back onto the card. Enable registers the Gallery modal state and moves the art mesh and a
 * frame toward the camera with AnimPath. It also starts a coroutine that fetches a
 * higher-resolution image, over HTTP or from a disk cache, and lays it over the art. OnGalleryEnd
 * is handed to ModalStates as the Gallery state's callback; it restores the layer, colliders and
 * material and animates the mesh home. CurrentCard is cleared only after that return finishes, and
 * it doubles as the active flag, so each Enable pairs with one end before the next.
 */
namespace BrisaTec.Ccg
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Text;
    using TMPro;
    using BrisaTec.Util;
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.UI;

    public class GalleryController : SceneSingleton<GalleryController>
    {
        /// <summary>
        /// Frame drawn around the zoomed art. It is faded by its own LerpToggle and hidden again
        /// once a lerp toward zero completes.
        /// </summary>
        public LerpToggle GalleryFrame;

        /// <summary>
        /// Renderer for the downloaded full-resolution image. While shown it is parented under the
        /// card's art mesh; afterwards it goes back under the overlay camera.
        /// </summary>
        public MeshRenderer GalleryArt;

        public Canvas Canvas;

        public TextMeshProUGUI ArtistName;

        public TextMeshProUGUI Title;

        /// <summary>
        /// Camera the art is reparented under and measured against. Start finds it by name when it
        /// is left unassigned.
        /// </summary>
        public Camera overlayCamera;

        public Button LeftButton;

        public Button RightButton;

        /// <summary>
        /// Handle for the download coroutine, kept so that a new Enable can stop the previous
        /// download first.
        /// </summary>
        private Coroutine GalleryFullArtCoroutine;

        /// <summary>
        /// Handle for the loop that copies the card mesh's UVs onto GalleryArt, stored so
        /// OnGalleryMeshLerp can stop it when GalleryArt's lerp completes.
        /// </summary>
        private Coroutine GalleryArtMatchArtMeshUVCoroutine;

        /// <summary>
        /// Held in fields rather than locals so that CancelGalleryFullArtCoroutine can abort and
        /// dispose a request that is still in flight.
        /// </summary>
        private UnityWebRequest GalleryArtHeadRequest;

        private UnityWebRequest GalleryArtGetRequest;

        /// <summary>
        /// Saved in Enable and written back in OnGalleryEnd, because the art mesh is moved to the
        /// AboveOverlay layer while zoomed.
        /// </summary>
        private int OriginalArtMeshLayer;

        /// <summary>
        /// Whether the card's collider was enabled before zooming. At the end, only colliders that
        /// were on are switched back on.
        /// </summary>
        private bool ColliderEnabled;

        private bool GalleryButtonColliderEnabled;

        /// <summary>
        /// Card material replaced in setArtMaterial, or null when no swap happened; null makes
        /// revertArtMaterial do nothing.
        /// </summary>
        private Material oldMaterial;

        /// <summary>
        /// Chosen per call by Enable or GalleryEnd(bool). When true, every zoom and restore
        /// animation uses a zero duration.
        /// </summary>
        private bool animImmediate;

        private Action onGalleryPrev;

        private Action onGalleryNext;

        /// <summary>
        /// Card being shown. It is non-null from Enable until finishedRestoreArtMeshPosition and
        /// serves as the IsActive flag.
        /// </summary>
        public IGalleryCard CurrentCard { get; private set; }

        public bool IsActive
        {
            get
            {
                return CurrentCard != null;
            }
        }

        public Action OnEnabledCallback { get; set; }

        public Action OnDisabledCallback { get; set; }

        public Action OnGalleryEndFinished { get; set; }

		/// <summary>
		/// Assigning a callback shows the left button and assigning null hides it, so the button
		/// appears only when there is a previous item to go to.
		/// </summary>
		public Action OnGalleryPrev
		{
			get
			{
				return onGalleryPrev;
			}
			set
			{
				onGalleryPrev = value;
				LeftButton.SetGameObjectActive(onGalleryPrev != null);
			}
		}

		/// <summary>
		/// Same pattern as OnGalleryPrev, driving the right button.
		/// </summary>
		public Action OnGalleryNext
		{
			get
			{
				return onGalleryNext;
			}
			set
			{
				onGalleryNext = value;
				RightButton.SetGameObjectActive(onGalleryNext != null);
			}
		}

		/// <summary>
		/// Subscribes to both LerpToggle completions and starts the frame hidden. It then reapplies
		/// button visibility so the buttons match the callbacks even if neither setter has run.
		/// </summary>
		private void Start()
        {
            if (XDebug.Verify(GalleryArt != null))
            {
                var lerp = this.GalleryArt.GetComponent<LerpToggle>();
                if (XDebug.Verify(lerp != null))
                {
                    lerp.OnLerpComplete += this.OnGalleryMeshLerp;
                }
            }

            if (XDebug.Verify(this.GalleryFrame != null))
            {
                this.GalleryFrame.gameObject.SetActive(false);
                this.GalleryFrame.OnLerpComplete += this.OnGalleryFrameLerp;
            }

            if (this.overlayCamera == null)
            {
                // The search includes inactive objects, so an OverlayCamera that is currently
                // disabled is still found.
                var go = GameObjectUtil.SlowFindByNameIncludeInactive("OverlayCamera");
                this.overlayCamera = (go != null) ? go.GetComponent<Camera>() : null;
                XDebug.VerifyWarn(this.overlayCamera != null, "GalleryController could not find OverlayCamera");
            }

			LeftButton.SetGameObjectActive(onGalleryPrev != null);
			RightButton.SetGameObjectActive(onGalleryNext != null);
		}

        private void Update()
        {
            // Input can end the gallery only while the window has focus, the Gallery modal state
            // is active and a card is shown.
            if (Application.isFocused && ModalStates.Instance.IsActive(ModalState.Gallery) && this.CurrentCard != null)
            {
                this.handleInput();
            }
        }

        public void ClickGalleryPrev()
        {
            OnGalleryPrev?.Invoke();
        }

        public void ClickGalleryNext()
        {
            OnGalleryNext?.Invoke();
        }

        /// <summary>
        /// Scrolling the wheel toward the user (a negative axis value) or pressing Space ends the
        /// gallery by clearing the modal state, the same call GalleryEnd makes.
        /// </summary>
        private void handleInput()
        {
            var end = false;

            if (Input.GetAxis("Mouse ScrollWheel") < 0)
            {
                end = true;
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                end = true;
            }

            if (end)
            {
                ModalStates.Instance.Clear(ModalState.Gallery);
            }
        }

        /// <summary>
        /// Removes the handler that Start added to GalleryArt's LerpToggle before the singleton
        /// base tears down.
        /// </summary>
        public override void OnDestroy()
        {
            if (GalleryArt != null)
            {
                var lerp = this.GalleryArt.GetComponent<LerpToggle>();
                if (XDebug.Verify(lerp != null))
                {
                    lerp.OnLerpComplete -= this.OnGalleryMeshLerp;
                }
            }

            base.OnDestroy();
        }

        /// <summary>
        /// These overloads wrap editor cards and in-game cards in their IGalleryCard adapters.
        /// </summary>
        public void Enable(BaseEditorCard card, string title = null, bool immediate = false)
        {
            this.Enable(new EditorGalleryCard(card), title, immediate);
        }

        public void Enable(BaseCard card, string title = null, bool immediate = false)
        {
            this.Enable(new GalleryCard(card), title, immediate);
        }

        /// <summary>
        /// Does nothing when a card is already shown. Otherwise it records the card and hands
        /// OnGalleryEnd to the Gallery modal state. It lifts the art mesh under the overlay camera
        /// and computes where the art and frame must land so the image fills the screen at its own
        /// aspect ratio. Running animations on the mesh and frame are cancelled first so the new
        /// paths take over.
        /// </summary>
        public void Enable(IGalleryCard card, string title = null, bool immediate = false)
        {
            if (XDebug.Verify(!IsActive))
            {
                AnimPath.Cancel(card.ArtMesh.gameObject, true);
                AnimPath.Cancel(GalleryFrame.gameObject, true);

                var uiData = GameDatabase.Instance.uiData;
                ModalStates.Instance.Set(ModalState.Gallery, null, OnGalleryEnd);
                card.OnGalleryShow(true);
                this.CurrentCard = card;

                var framing = card.Framing;
                var artMesh = card.ArtMesh;

                var artData = ArtDatabase.Instance.GetArtDataFromFraming(framing, card.Name);
                if (!XDebug.Verify(artData != null))
                {
                    return;
                }

                this.animImmediate = immediate;

                // worldPositionStays is true, so the mesh keeps its on-screen pose at the start of
                // the zoom even though its parent changes.
                artMesh.transform.SetParent(this.overlayCamera.transform, true);
                this.OriginalArtMeshLayer = artMesh.gameObject.layer;
                artMesh.gameObject.layer = Layers.AboveOverlay;

                // Colliders are switched off while zoomed and their prior state is remembered, so
                // a collider that was already disabled stays disabled after the gallery ends.
                this.ColliderEnabled = card.Collider != null ? card.Collider.enabled : false;
                if (this.ColliderEnabled)
                {
                    card.Collider.enabled = false;
                }

                this.GalleryButtonColliderEnabled = card.GalleryButtonCollider != null ? card.GalleryButtonCollider.enabled : false;
                if (this.GalleryButtonColliderEnabled)
                {
                    card.GalleryButtonCollider.enabled = false;
                }

                this.setArtMaterial(artMesh, card);

                // The frame starts 0.1 units in front of the art along the art's forward normal,
                // matching the art's rotation and taking its world scale.
                float frameOffset = 0.1f;
                var normal = artMesh.transform.rotation * Vector3.forward;
                GalleryFrame.transform.position = artMesh.transform.position + normal * frameOffset;
                GalleryFrame.transform.rotation = artMesh.transform.rotation;
                GalleryFrame.transform.localScale = artMesh.transform.lossyScale;
                GalleryFrame.TransitionSec = this.animImmediate ? 0.0f : uiData.GalleryZoomSec;

                GalleryFrame.gameObject.SetActive(true);
                GalleryFrame.LerpTo(1.0f);

                // Two planes parallel to the card, 0.1 and 0.2 units behind it, give the camera
                // distances fL and aL. The frame and art are flown to those distances straight
                // ahead of the camera, which keeps the art behind the frame.
                var framePlane = new Plane(normal, card.Transform.position + normal * -frameOffset);
                var artPlane = new Plane(normal, card.Transform.position + normal * -frameOffset * 2.0f);
                var fL = (float)Mathf.Abs(framePlane.GetDistanceToPoint(this.overlayCamera.transform.position));
                var aL = (float)Mathf.Abs(artPlane.GetDistanceToPoint(this.overlayCamera.transform.position));
                Vector3 frameDest = this.overlayCamera.transform.position + this.overlayCamera.transform.rotation * Vector3.forward * fL;
                Vector3 artDest = this.overlayCamera.transform.position + this.overlayCamera.transform.rotation * Vector3.forward * aL;

                var destAspect = (float)artData.fullw / (float)artData.fullh;
                var aspect = (float)Screen.width / (float)Screen.height;
                // Unity's fieldOfView is vertical, so 2·d·tan(fov/2) is the visible height at
                // distance d: the art's height at aL and the frame's at fL.
                var artW = 2.0f * aL * Mathf.Tan(this.overlayCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                var frameW = 2.0f * fL * Mathf.Tan(this.overlayCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                // When the art is wider than the screen, width is the limiting side. Example: a
                // 4:3 screen (1.33), 16:9 art (1.78) and a visible height of 2 give _w = 2.67,
                // filling the width, and _h = 2.67 / 1.78 = 1.5. Equal aspect ratios take the
                // vertical branch.
                var horizontalFit = (destAspect > aspect);
                Vector3 artScale;
                Vector3 frameScale;
                if (horizontalFit)
                {
                    float _w = artW * aspect;
                    float _h = artW * aspect / destAspect;
                    var _dstRight = artDest + this.overlayCamera.transform.rotation * Vector3.right * _w / 2.0f;
                    // The frame's right edge is moved inward by the border width in screen pixels
                    // and reprojected onto the art plane. The ratio of that shrunk half-width to
                    // the full half-width scales the art down, so a band of frame stays visible
                    // around it.
                    var imgRatio = (this.GetArtRightFromFrameRight(_dstRight, artPlane) - artDest).magnitude / (_dstRight - artDest).magnitude;
                    artScale = new Vector3(_w, _h, 1.0f) * imgRatio;
                    frameScale = new Vector3(frameW * aspect, frameW * aspect / destAspect, 0.0f);
                }
                else
                {
                    // In the height-limited case the art takes the full visible height and its
                    // width follows the art's aspect ratio. The border ratio is measured on the
                    // top edge instead.
                    float _h = artW;
                    float _w = artW * destAspect;
                    var _dstUp = artDest + this.overlayCamera.transform.rotation * Vector3.up * _h / 2.0f;
                    var imgRatio = (this.GetArtTopFromFrameTop(_dstUp, artPlane) - artDest).magnitude / (_dstUp - artDest).magnitude;
                    artScale = new Vector3(_w, _h, 1.0f) * imgRatio;
                    frameScale = new Vector3(frameW * destAspect, frameW, 0.0f);
                }

                // Stops any earlier download and its requests before starting one sized for the
                // branch just chosen.
                this.CancelGalleryFullArtCoroutine();
                MonoBehaviourUtil.SafeStartCoroutine(this, ref this.GalleryFullArtCoroutine, this.GalleryFullArt(framing, artMesh, horizontalFit));

                if (XDebug.Verify(this.ArtistName != null))
                {
                    // Artist names are localization keys; an empty key shows no name.
                    this.ArtistName.text = !string.IsNullOrEmpty(artData.artist) ? Localization.Get(artData.artist) : string.Empty;
                }

                if (XDebug.Verify(this.Title != null))
                {
                    this.Title.text = title ?? string.Empty;
                }

                // The art starts from the card's cropped UVs and ends at offset zero and scale
                // one, the whole texture. GalleryFullArt later drives GalleryArt toward these same
                // targets.
                var artMeshTextureOffset = Vector2.zero;
                var artMeshTextureScale = Vector2.one;
                var artMeshTransform = artMesh.transform;
                var artMeshMaterial = artMesh.material;
                AnimPath.Animate(
                    artMesh.gameObject,
                    new[]
                    {
                        new AnimPath.Node(
                            artMeshTransform.position,
                            artMeshTransform.rotation,
                            artMeshTransform.lossyScale,
                            artMeshMaterial.mainTextureOffset,
                            artMeshMaterial.mainTextureScale,
                            0.0f),
                        new AnimPath.Node(
                            artDest,
                            this.overlayCamera.transform.rotation,
                            artScale,
                            artMeshTextureOffset,
                            artMeshTextureScale,
                            this.animImmediate ? 0.0f : uiData.GalleryZoomSec),
                    },
                    () =>
                    {
                        // CurrentCard is read when the zoom finishes rather than captured earlier.
                        // The null check skips ShowCard if the card has been cleared by then.
                        var card2 = this.CurrentCard;
                        if (this.Canvas != null)
                        {
                            this.Canvas.SetGameObjectActive(true);
                        }

                        card2?.ShowCard(0.0f);
                    },
                    AnimPath.PathFlags.Default);
                AnimPath.Animate(
                    GalleryFrame.gameObject,
                    new[]
                    {
                        new AnimPath.Node(
                            frameDest,
                            this.overlayCamera.transform.rotation,
                            frameScale,
                            this.animImmediate ? 0.0f : uiData.GalleryZoomSec),
                    },
                    null,
                    AnimPath.PathFlags.Default);

                // Fires as soon as the zoom starts, not when it completes.
                if (this.OnEnabledCallback != null)
                {
                    this.OnEnabledCallback();
                }
            }
        }

		/// <summary>
		/// Swaps in a copy of the UI art material only when the card's shader differs. The copy
		/// takes over the texture, offset and scale so the image looks unchanged, and the original
		/// is kept in oldMaterial for revertArtMaterial. Reading renderer.material gives the
		/// renderer its own material instance, so no shared material is edited.
		/// </summary>
		private void setArtMaterial(MeshRenderer renderer, IGalleryCard card)
        {
            if (!XDebug.Verify(renderer.material != null))
            {
                return;
            }

            if (!XDebug.Verify(GameDatabase.Instance.uiData.ArtMaterial != null))
            {
                return;
            }

            // image
            Material mat = null;
            if (renderer.material.shader != GameDatabase.Instance.uiData.ArtMaterial.shader)
            {
                mat = GameObject.Instantiate(GameDatabase.Instance.uiData.ArtMaterial);
            }

            // Cleared on every call, so a revert after a call that did not swap leaves the
            // renderer alone.
            this.oldMaterial = null;
            if (mat != null)
            {
                this.oldMaterial = renderer.material;
                mat.mainTexture = this.oldMaterial.mainTexture;
                mat.mainTextureOffset = this.oldMaterial.mainTextureOffset;
                mat.mainTextureScale = this.oldMaterial.mainTextureScale;
                renderer.material = mat;
            }
        }

        private void revertArtMaterial(MeshRenderer renderer)
        {
            if (this.oldMaterial != null)
            {
                renderer.material = this.oldMaterial;
            }
        }

        /// <summary>
        /// Frame border width, converted from points to pixels for the screen-space offsets below.
        /// </summary>
        private float GalleryFrameBorderPixels => InputNormalizer.PointsToPixels(GameDatabase.Instance.uiData.GalleryBorderPoints);

		/// <summary>
		/// These four helpers move a point by the border width in screen pixels and project it back
		/// onto the art plane. Art edges are found by moving frame edges toward the centre, and
		/// frame edges by moving art edges outward. Screen y grows upward, so a negative y moves a
		/// top edge down.
		/// </summary>
		private Vector3 GetArtTopFromFrameTop(Vector3 frameTop, Plane artPlane)
        {
            var borderOffsetPixels = new Vector2(0f, -this.GalleryFrameBorderPixels);
            OffsetByCameraPixels(this.overlayCamera, artPlane, frameTop, borderOffsetPixels, out Vector3 artTop);
            return artTop;
        }

        private Vector3 GetFrameTopFromArtTop(Vector3 artTop, Plane artPlane)
        {
            var borderOffsetPixels = new Vector2(0f, this.GalleryFrameBorderPixels);
            OffsetByCameraPixels(this.overlayCamera, artPlane, artTop, borderOffsetPixels, out Vector3 frameTop);
            return frameTop;
        }

        private Vector3 GetFrameRightFromArtRight(Vector3 artRight, Plane artPlane)
        {
            var borderOffsetPixels = new Vector2(this.GalleryFrameBorderPixels, 0f);
            OffsetByCameraPixels(this.overlayCamera, artPlane, artRight, borderOffsetPixels, out Vector3 frameRight);
            return frameRight;
        }

        private Vector3 GetArtRightFromFrameRight(Vector3 frameRight, Plane artPlane)
        {
            var borderOffsetPixels = new Vector2(-this.GalleryFrameBorderPixels, 0f);
            OffsetByCameraPixels(this.overlayCamera, artPlane, frameRight, borderOffsetPixels, out Vector3 artRight);
            return artRight;
        }

        /// <summary>
        /// Projects the world point to screen space, adds the pixel offset, and casts a camera ray
        /// through the shifted pixel onto the plane. The screen point's z carries through, but the
        /// ray starts at the camera.
        /// </summary>
        private static bool OffsetByCameraPixels(UnityEngine.Camera camera, Plane plane, Vector3 worldPoint, Vector2 screenPixels, out Vector3 offsettedWorldPoint)
        {
            var screenPoint = camera.WorldToScreenPoint(worldPoint);
            screenPoint += (Vector3)screenPixels;
            var ray = camera.ScreenPointToRay(screenPoint);
            return Raycast(plane, ray, out offsettedWorldPoint);
        }

        /// <summary>
        /// When the ray is parallel to the plane or the plane lies behind it, the intercept is
        /// Vector3.zero and false is returned.
        /// </summary>
        private static bool Raycast(Plane plane, Ray ray, out Vector3 intercept)
        {
			if (plane.Raycast(ray, out var distance))
			{
				intercept = ray.GetPoint(distance);
				return true;
			}

			intercept = default;
			return false;
		}

        /// <summary>
        /// Both overloads end by clearing the Gallery modal state; the second also chooses whether
        /// the return animation is instant.
        /// </summary>
        public void GalleryEnd()
        {
            ModalStates.Instance.Clear(ModalState.Gallery);
        }

        public void GalleryEnd(bool immediate)
        {
            this.animImmediate = immediate;
            ModalStates.Instance.Clear(ModalState.Gallery);
        }

        /// <summary>
        /// Returns at once when no card is shown, so a repeated end does nothing. Otherwise it
        /// hides the canvas and undoes Enable's changes. If the card's GameObject is gone, no
        /// animation runs and finishing happens immediately. Otherwise the mesh flies home, and
        /// finishing waits for that animation.
        /// </summary>
        public void OnGalleryEnd()
        {
            if (this.CurrentCard == null)
            {
                return;
            }

            AnimPath.Cancel(this.GalleryFrame.gameObject, true);

            if (this.Canvas != null)
            {
                this.Canvas.SetGameObjectActive(false);
            }

            if (this.CurrentCard.GameObject != null)
            {
                AnimPath.Cancel(this.CurrentCard.ArtMesh.gameObject, true);
                this.CurrentCard.ArtMesh.gameObject.layer = this.OriginalArtMeshLayer;

                if (this.ColliderEnabled)
                {
                    this.CurrentCard.Collider.enabled = true;
                }

                if (this.GalleryButtonColliderEnabled)
                {
                    this.CurrentCard.GalleryButtonCollider.enabled = true;
                }

                // ShowCard is called with 1 here and with 0 when the zoom completes in Enable.
                this.CurrentCard.ShowCard(1.0f);
                restoreArtMeshPosition(this.CurrentCard, this.animImmediate ? 0.0f : GameDatabase.Instance.uiData.GalleryZoomSec);
            }
            else
            {
                // GalleryArt may still be parented under the destroyed card's mesh, so it is moved
                // back under the overlay camera with its local values kept.
                GalleryArt.transform.SetParent(this.overlayCamera.transform, false);
                this.finishedRestoreArtMeshPosition();
            }

            this.OnDisabledCallback?.Invoke();
        }

        /// <summary>
        /// Reparents the art mesh to its original parent, keeping its world pose. It then animates
        /// the mesh in local space to the prefab's local position, rotation and scale, and its UVs
        /// back to the cropped framing. The finish callback snaps the transform to those values,
        /// returns GalleryArt to the camera, restores the material and clears CurrentCard. The
        /// CallFinishOn flags name destroy, disable, cancel and append, so that cleanup is also
        /// requested when the animation is cut short.
        /// </summary>
        private void restoreArtMeshPosition(IGalleryCard card, float transitionSec)
        {
            var artMesh = card.ArtMesh;
            var parent = card.ArtMeshParent;
            artMesh.transform.SetParent(parent, true);

            var prefab = card.Prefab;
            var artpos = prefab.ArtMesh.transform.localPosition;
            var artsca = prefab.ArtMesh.transform.localScale;
            var artrot = prefab.ArtMesh.transform.localRotation;
            // World-space pose for the frame, derived from the parent and the prefab's local art
            // transform.
            var parentPos = parent.TransformPoint(artpos);
            var parentRot = parent.rotation * artrot;
            var parentSca = Vector3.Scale(parent.lossyScale, artsca);

            var artTexture = (Texture2D)artMesh.material.mainTexture;
            var framing = card.Framing;
            // Recomputes the crop that the card normally shows from the texture, the framing and
            // the card's inverse aspect ratio.
            ArtDatabase.Instance.GetMaterialOffsetScale(artTexture, framing, card.ArtInverseAspectRatio, out var offset, out var scale);
            AnimPath.Animate(artMesh.gameObject,
                new[] { new AnimPath.Node(artpos, artrot, artsca, offset, scale, transitionSec) },
                () =>
                {
                    artMesh.transform.localRotation = artrot;
                    artMesh.transform.localScale = artsca;
                    artMesh.transform.localPosition = artpos;

                    GalleryArt.transform.SetParent(this.overlayCamera.transform, false);

                    this.revertArtMaterial(artMesh);

                    this.finishedRestoreArtMeshPosition();
                },
                AnimPath.PathFlags.CallFinishOnDestroy | AnimPath.PathFlags.CallFinishOnDisable | AnimPath.PathFlags.CallFinishOnCancel | AnimPath.PathFlags.CallFinishOnAppend | AnimPath.PathFlags.DisallowAppend | AnimPath.PathFlags.DestroyOnDisable | AnimPath.PathFlags.PositionLocal | AnimPath.PathFlags.RotationLocal);

            // GalleryArt fades out while the UV copier keeps it cropped like the shrinking art
            // mesh until the mesh reaches this offset and scale.
            var lerp = GalleryArt.GetComponent<LerpToggle>();
            lerp.LerpTo(0.0f);
            MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref GalleryArtMatchArtMeshUVCoroutine, this.GalleryArtMatchArtMeshUV(artMesh, offset, scale));

            // Dividing by the world scale of the frame's parent turns the wanted world scale into
            // a local scale. The target z is nudged by 0.001.
            var parentScale = new Vector3(parentSca.x / this.GalleryFrame.transform.parent.lossyScale.x, parentSca.y / this.GalleryFrame.transform.parent.lossyScale.y, parentSca.z / this.GalleryFrame.transform.parent.lossyScale.z);
            this.GalleryFrame.LerpTo(0.0f);
            AnimPath.Animate(GalleryFrame.gameObject, new[] { new AnimPath.Node(parentPos + new Vector3(0.0f, 0.0f, 0.001f), parentRot, parentScale, transitionSec) }, null, AnimPath.PathFlags.Default);
        }

        /// <summary>
        /// CurrentCard is cleared here rather than in OnGalleryEnd, which keeps IsActive true until
        /// the return animation finishes, so Enable refuses a new card in the meantime.
        /// </summary>
        private void finishedRestoreArtMeshPosition()
        {
            if (this.CurrentCard != null)
            {
                this.CurrentCard.OnGalleryShow(false);
                this.CurrentCard = null;
            }

            this.OnGalleryEndFinished?.Invoke();
        }

        /// <summary>
        /// The UV copier is stopped whenever GalleryArt's LerpToggle completes, whether it was
        /// fading in or out.
        /// </summary>
        private void OnGalleryMeshLerp(object sender, LerpCompleteArgs args)
        {
            MonoBehaviourUtil.SafeStopCoroutine(this, ref this.GalleryArtMatchArtMeshUVCoroutine);
        }

        private void OnGalleryFrameLerp(object sender, LerpCompleteArgs args)
        {
            // Hides the frame only after a lerp that was heading to zero, so it stays visible
            // after zooming in.
            if (this.GalleryFrame.TargetConversion == 0.0f)
            {
                this.GalleryFrame.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Each frame, copies the card mesh's main texture offset and scale onto GalleryArt so the
        /// overlay image crops the same way while the mesh animates. The loop stops once the values
        /// copied in a frame equal the targets, when the mesh is destroyed, or after ten seconds
        /// with a warning.
        /// </summary>
        private IEnumerator GalleryArtMatchArtMeshUV(MeshRenderer artMesh, Vector2 targetOffset, Vector2 targetScale)
        {
            var startTime = Time.time;
            Vector2 textureOffset;
            Vector2 textureScale;
            do
            {
                if (artMesh == null)
                {
                    break;
                }

                textureOffset = artMesh.material.GetTextureOffset("_MainTex");
                textureScale = artMesh.material.GetTextureScale("_MainTex");
                GalleryArt.material.SetTextureOffset("_MainTex", textureOffset);
                GalleryArt.material.SetTextureScale("_MainTex", textureScale);

                if (Time.time > (startTime + 10.0f))
                {
                    XDebug.LogWarning("Gallery zoom didn't reach expected uv: {0} and scale: {1} actual uv: {2} actual scale: {3}", targetOffset, targetScale, textureOffset, textureScale);
                    break;
                }

                yield return null;
            } while (textureOffset != targetOffset || textureScale != targetScale);
        }

        /// <summary>
        /// Maps a framing GUID to its art's file name with .jpg appended. Returns null when the
        /// framing or its art data is unknown.
        /// </summary>
        private static string GetArtFilename(GUID framingGuid)
        {
            if (ArtDatabase.Instance.FramingByGuid.TryGetValue(framingGuid, out var framing))
            {
                var art = ArtDatabase.Instance.GetArtData(framing.art);
                if (art != null)
                {
                    return art.file + ".jpg";
                }
            }

            return null;
        }

        /// <summary>
        /// Picks a resolution and asks with HEAD whether the cached file matches the server copy.
        /// It then either downloads with GET and writes the bytes to the cache, or loads the cached
        /// file, and lays the texture over the art mesh. Each failure logs and stops, leaving the
        /// cropped card art on screen. isFullArtTouchingSides is Enable's horizontal-fit flag,
        /// choosing screen width or height as the size to cover.
        /// </summary>
        private IEnumerator GalleryFullArt(GUID framingGuid, MeshRenderer artMesh, bool isFullArtTouchingSides)
        {
            var downloadUrl = ClientController.Instance.GameSettings.GalleryUrlFormat ?? "http://10.1.10.100/gallery/{1}.jpg";
            var resolutions = new[] {1024, 2048};
            var resolutionScaleFactor = 1.15f;
            var resolution = resolutions[0];
            var galleryResolutionTargetDimension = isFullArtTouchingSides ? Screen.width : Screen.height;
            // Scanning from largest to smallest leaves the smallest size whose 1.15× exceeds the
            // target. Example: at a height of 1080, 2048×1.15 = 2355 passes and then 1024×1.15 =
            // 1177.6 passes, giving 1024. At 1440, only 2048 passes. Above 2355 neither passes,
            // and the initial 1024 stays.
            for (var i = resolutions.Length - 1; i >= 0; i--)
            {
                if (galleryResolutionTargetDimension < (resolutions[i] * resolutionScaleFactor))
                {
                    resolution = resolutions[i];
                }
            }

            // Without a known file name there is nothing to fetch.
            var fileName = GetArtFilename(framingGuid);
            if (fileName == null)
            {
                yield break;
            }

            string url;
            try
            {
                // The format receives the resolution as {0} and the file name as {1}. A malformed
                // format throws FormatException, which ends the coroutine with a warning.
                url = string.Format(downloadUrl, resolution, fileName);
            }
            catch (FormatException ex)
            {
                XDebug.LogWarning("Failed to format Gallery URL {0} {1} {2}: {3}", downloadUrl, resolution, fileName, ex);
                yield break;
            }

            try
            {
                this.GalleryArtHeadRequest = UnityWebRequest.Head(url);
                yield return this.GalleryArtHeadRequest.SendWebRequest();

                if (this.GalleryArtHeadRequest.isNetworkError)
                {
                    XDebug.LogWarning("Failed to send HTTP HEAD to {0}: {1}", url, this.GalleryArtHeadRequest.error);
                    yield break;
                }

                // Any status outside 2xx ends the fetch here, with the sorted response headers
                // logged.
                if (this.GalleryArtHeadRequest.responseCode < 200L || this.GalleryArtHeadRequest.responseCode >= 300L)
                {
                    XDebug.LogWarning("HTTP HEAD to {0} returned status code: {1} headers: {2}", url, this.GalleryArtHeadRequest.responseCode, this.FormatHeaders(this.GalleryArtHeadRequest.GetResponseHeaders()));
                    yield break;
                }

                Texture2D texture = null;
                var localPath = this.GetGalleryPath(framingGuid, resolution);
                // The cache is used only when HEAD reports a matching size and a Last-Modified no
                // later than the file's write time.
                if (!this.IsCachedGalleryArtCurrent(localPath, this.GalleryArtHeadRequest))
                {
                    this.GalleryArtGetRequest = UnityWebRequestTexture.GetTexture(url);
                    yield return this.GalleryArtGetRequest.SendWebRequest();

                    var downloadHandler = this.GalleryArtGetRequest.downloadHandler as DownloadHandlerTexture;
                    if (XDebug.Verify(downloadHandler != null))
                    {
                        var hastLastModifiedTime = TryGetLastModified(this.GalleryArtGetRequest, out DateTime lastModifiedTime);

                        // Waits until either the handler or the request reports it is done.
                        while (!downloadHandler.isDone && !this.GalleryArtGetRequest.isDone)
                        {
                            XDebug.Log("Waiting for downloader to finish downloading {0}", url);
                            yield return null;
                        }

                        if (this.GalleryArtGetRequest.isHttpError)
                        {
                            XDebug.LogWarning("Failed to send HTTP GET to {0}: {1}, code: {2}", url, this.GalleryArtGetRequest.error, this.GalleryArtGetRequest.responseCode);
                            yield break;
                        }

                        if (this.GalleryArtGetRequest.responseCode < 200L || this.GalleryArtGetRequest.responseCode >= 300L)
                        {
                            XDebug.LogWarning("HTTP GET to {0} returned status code: {1} headers: {2}", url, this.GalleryArtGetRequest.responseCode, this.FormatHeaders(this.GalleryArtGetRequest.GetResponseHeaders()));
                            yield break;
                        }

                        texture = downloadHandler.texture;

                        // Cached copies live under a per-resolution folder that is created on
                        // demand.
                        var dir = FileSystem.GetDirectoryFromFilePath(localPath);
                        FileSystem.VerifyDirectoryExists(dir);
                        var bytes = downloadHandler.data;
                        // The bytes are written asynchronously and not awaited, so the texture is
                        // applied while the file may still be writing. The completion callback
                        // stamps the file with the server's Last-Modified, which is what lets
                        // IsCachedGalleryArtCurrent accept it next time.
                        var writer = new BufferedStream(new FileStream(localPath, FileMode.Create, FileAccess.Write));
                        writer.BeginWrite(bytes, 0, bytes.Length, asyncResult =>
                        {
                            writer.EndWrite(asyncResult);
                            writer.Close();
                            if (hastLastModifiedTime)
                            {
                                FileSystem.GetFileInfo(localPath).LastWriteTimeUtc = lastModifiedTime;
                            }
                        }, null);
                    }
                }
                else
                {
                    var fileLoader = new WWW($"file://{localPath}");
                    yield return fileLoader;

                    texture = fileLoader.textureNonReadable;
                }

                if (texture != null)
                {
                    // The previous gallery texture is destroyed before being replaced, so repeated
                    // zooms do not pile up textures.
                    if (this.GalleryArt.material.mainTexture != null)
                    {
                        Destroy(this.GalleryArt.material.mainTexture);
                    }

                    // Clamp stops the edge pixels from wrapping while the UVs animate.
                    texture.wrapMode = TextureWrapMode.Clamp;
                    this.GalleryArt.material.mainTexture = texture;
                    this.GalleryArt.gameObject.layer = artMesh.gameObject.layer;

                    // GalleryArt takes the mesh's layer and becomes its child with local values
                    // kept, so it follows the mesh through the rest of the zoom.
                    this.GalleryArt.transform.SetParent(artMesh.transform, false);

                    this.GalleryArt.gameObject.SetActive(true);
                    var zoom = this.GalleryArt.GetComponent<LerpToggle>();
                    // Fades in from zero while the copier drives its UVs to the full texture at
                    // offset zero and scale one.
                    zoom.ConversionProportion = 0;
                    zoom.LerpTo(1);

                    MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref this.GalleryArtMatchArtMeshUVCoroutine, this.GalleryArtMatchArtMeshUV(artMesh, Vector2.zero, Vector2.one));
                }
            }
            finally
            {
                // Runs on completion and on every early yield break, disposing whichever requests
                // were created and clearing the fields.
                if (this.GalleryArtHeadRequest != null)
                {
                    this.GalleryArtHeadRequest.Dispose();
                    this.GalleryArtHeadRequest = null;
                }

                if (this.GalleryArtGetRequest != null)
                {
                    this.GalleryArtGetRequest.Dispose();
                    this.GalleryArtGetRequest = null;
                }
            }

            this.GalleryFullArtCoroutine = null;
        }

        /// <summary>
        /// A missing or unparseable Content-Length or Last-Modified forces a download. Example:
        /// HEAD reports 204800 bytes and a Last-Modified equal to the file's write time, and the
        /// file holds 204800 bytes, so the cache is used. Any other length or a newer server time
        /// re-downloads.
        /// </summary>
        private bool IsCachedGalleryArtCurrent(string localPath, UnityWebRequest headRequest)
        {
            var contentLengthStr = headRequest.GetResponseHeader("content-length");
            if (!int.TryParse(contentLengthStr, out var contentLength))
            {
                XDebug.LogWarning("Failed to parse content-length {0} as int in HTTP HEAD to {1}", contentLengthStr, headRequest.url);
                return false;
            }

            if (!TryGetLastModified(headRequest, out var lastModifiedTime))
            {
                return false;
            }

            if (FileSystem.FileExists(localPath))
            {
                var fileInfo = FileSystem.GetFileInfo(localPath);
                return contentLength == fileInfo.Length && lastModifiedTime <= fileInfo.LastWriteTimeUtc;
            }

            return false;
        }

        /// <summary>
        /// Each resolution has its own folder under persistent data, so the 1024 and 2048 copies of
        /// one image are cached apart. Returns null when the file name is unknown.
        /// </summary>
        private string GetGalleryPath(GUID framingGuid, int resolution)
        {
            var fileName = GetArtFilename(framingGuid);
            return fileName != null ? FileSystem.PathCombine(FileSystem.PersistentDataPath, "Gallery", resolution.ToString(), fileName) : null;
        }

        /// <summary>
        /// A missing header returns false quietly; a header that DateTime.TryParse rejects also
        /// logs a warning.
        /// </summary>
        private static bool TryGetLastModified(UnityWebRequest request, out DateTime lastModifiedTime)
        {
            lastModifiedTime = default;
            var lastModifiedStr = request.GetResponseHeader("last-modified");
            if (string.IsNullOrEmpty(lastModifiedStr))
            {
                return false;
            }

            if (!DateTime.TryParse(lastModifiedStr, out lastModifiedTime))
            {
                XDebug.LogWarning("Failed to parse last-modified: {0} as DateTime in HTTP {1} to {2}", lastModifiedStr, request.method, request.url);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sorts headers by key and joins them as quoted key and value pairs separated by a comma
        /// and space, for warning messages. A null dictionary gives an empty string.
        /// </summary>
        private string FormatHeaders(System.Collections.Generic.Dictionary<string, string> headers)
        {
            var headerSb = new StringBuilder();
            if (XDebug.Verify(headers != null))
            {
                var sortedHeaders = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>(headers);
                sortedHeaders.Sort(Algorithm.KeyValueCompare);

                var first = true;
                foreach (var kvp in sortedHeaders)
                {
                    if (!first)
                    {
                        headerSb.Append(", ");
                    }

                    headerSb.AppendFormat("\"{0}\": \"{1}\"", kvp.Key, kvp.Value);
                    first = false;
                }
            }

            return headerSb.ToString();
        }

        /// <summary>
        /// Stops the download coroutine, then aborts and disposes both requests it may still hold.
        /// </summary>
        private void CancelGalleryFullArtCoroutine()
        {
            MonoBehaviourUtil.SafeStopCoroutine(this, ref this.GalleryFullArtCoroutine);
            SafeAbort(ref this.GalleryArtHeadRequest);
            SafeAbort(ref this.GalleryArtGetRequest);
        }

        /// <summary>
        /// Aborts only unfinished requests but always disposes, and nulls the field through ref so
        /// later checks see no request.
        /// </summary>
        private void SafeAbort(ref UnityWebRequest request)
        {
            if (request != null)
            {
                if (!request.isDone)
                {
                    request.Abort();
                }

                request.Dispose();
                request = null;
            }
        }
    }
}
