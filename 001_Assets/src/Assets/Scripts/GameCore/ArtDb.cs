using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class FramingData
    {
        /// <summary>
        /// Card artwork GUID
        /// </summary>
        public GUID Guid;

        /// <summary>
        /// Art name
        /// </summary>
        public string name;

        /// <summary>
        /// Art asset name
        /// </summary>
        public string art;

        /// <summary>
        /// X offset
        /// </summary>
        public float x;

        /// <summary>
        /// Y offset
        /// </summary>
        public float y;

        /// <summary>
        /// Width
        /// </summary>
        public float w;

        /// <summary>
        /// Convert a framing rectangle into UV rectangle
        /// </summary>
        public Rect GetUVRect(Texture tex, float aspectRatio = 1.0f)
        {
            float refFullWidth = 0.0f;
            float refFullHeight = 0.0f;

            var artData = ArtDatabase.Instance.GetArtData(art);
            if (artData != null)
            {
                refFullWidth = artData.fullw > 0 ? artData.fullw : artData.fullh > 0 ? artData.fullh.GetPowerOfTwoCeiling() : 0.0f;
                refFullHeight = artData.fullh > 0 ? artData.fullh : artData.fullw > 0 ? artData.fullw.GetPowerOfTwoCeiling() : 0.0f;
            }

            if (refFullWidth <= 0.0f || refFullHeight <= 0.0f)
            {
                XDebug.LogWarning("Art data error on {0}: missing full width or height (possible streching).", art);

                refFullWidth = refFullWidth > 0 ? refFullWidth : tex.width;
                refFullHeight = refFullHeight > 0 ? refFullHeight : tex.height;
            }

            float x = this.x;
            float y = this.y;
            float w = this.w;
            float h;

            float inverseAspect = aspectRatio > 0.01f ? 1.0f / aspectRatio : 1.0f;

            // Set the UV height if width is unset
            if (w == 0)
            {
                // Set the default width (full width - current x position and limit it to the texture height / aspect ratio)
                float dw = (refFullWidth - x);
                float dh = Mathf.Ceil((refFullHeight - y) / inverseAspect);
                w = Mathf.Min(dw, dh);

                h = XMath.Abs(w) * inverseAspect;
            }
            // Use a square UV if aspect ratio is zero
            else if (aspectRatio < 0.01f)
            {
                h = refFullHeight;
            }
            // Regular
            else
            {
                h = XMath.Abs(w) * inverseAspect;
            }

            return new Rect(x / refFullWidth, 1.0f - ((y + h) / refFullHeight), w / refFullWidth, h / refFullHeight);
        }
    }

    /// <summary>
    /// Individual art element data
    /// </summary>
    public class ArtData
    {
        /// <summary>
        /// Artwork GUID
        /// </summary>
        public GUID Guid;

        /// <summary>
        /// Name
        /// </summary>
        public string name;

        /// <summary>
        /// Artist's name
        /// </summary>
        public string artist;

        /// <summary>
        /// File pattern name
        /// </summary>
        public string file;

        /// <summary>
        /// Full (power of two) width
        /// </summary>
        public float fullw;

        /// <summary>
        /// Full (power of two) height
        /// </summary>
        public float fullh;
    }

    /// <summary>
    /// Face off intro data
    /// </summary>
    public class IntroData
    {
        /// <summary>
        /// Portrait GUID
        /// </summary>
        public GUID Portrait;

        /// <summary>
        /// Left intro GUID
        /// </summary>
        public GUID IntroLeft;

        /// <summary>
        /// Right intro GUID
        /// </summary>
        public GUID IntroRight;

        /// <summary>
        /// Flip art left side
        /// </summary>
        public bool FlipLeft;

        /// <summary>
        /// Flip art right side
        /// </summary>
        public bool FlipRight;

        /// <summary>
        /// Scale
        /// </summary>
        public Vector2 Scale;

        /// <summary>
        /// Left offset
        /// </summary>
        public Vector2 LeftOffs;

        /// <summary>
        /// Right offset
        /// </summary>
        public Vector2 RightOffs;
    }
}
