/*
 * Adapts a UILineRenderer to the TouchableBorderLineRenderer properties: colour, line thickness
 * and points are read from and written to the assigned renderer, so this component keeps no copy
 * of them.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
    public class TouchableBorderUILineRenderer : TouchableBorderLineRenderer
    {
        /// <summary>
        /// This must be assigned before any property is used, because every getter and setter
        /// dereferences it directly.
        /// </summary>
        public UILineRenderer UILineRenderer;
        override public Color Color
        {
            get
            {
                return this.UILineRenderer.color;
            }
            set
            {
                this.UILineRenderer.color = value;
            }
        }
        override public float LineThickness
        {
            get
            {
                return this.UILineRenderer.LineThickness;
            }
            set
            {
                this.UILineRenderer.LineThickness = value;
            }
        }

        override public List<Vector2> Points
        {
            get
            {
                return this.UILineRenderer.Points;
            }
            set
            {
                this.UILineRenderer.Points = value;
            }
        }
    }
}
