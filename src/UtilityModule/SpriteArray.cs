/*
 * Holds four sprite variants and picks one by pixel size. Thresholds of 192, 96 and 48 are
 * exclusive lower bounds for Large, Medium and Small, and anything else gets Tiny. All three
 * lookup methods apply the same thresholds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UtilityModule
{
    [System.Serializable]
    public class SpriteArray
    {
        public Sprite Tiny;

        public Sprite Small;

        public Sprite Medium;

        public Sprite Large;

        public Sprite GetSpriteForRectTrans(Image img)
        {
            // A missing image falls back to the largest sprite.
            if(img == null)
            {
                return Large;
            }

            // The smaller rect side decides. A 200 by 100 rect gives 100, so Medium. A side of
            // exactly 96 gives Small.
            float min = Mathf.Min(img.rectTransform.rect.width, img.rectTransform.rect.height);

            if (min > 192f)
            {
                return Large;
            }

            if (min > 96f)
            {
                return Medium;
            }

            if (min > 48f)
            {
                return Small;
            }

            return Tiny;
        }

        public Sprite GetSpriteForDimensions(float width, float height)
        {
            float min = Mathf.Min(width, height);

            if(min > 192f)
            {
                return Large;
            }

            if (min > 96f)
            {
                return Medium;
            }

            if (min > 48f)
            {
                return Small;
            }

            return Tiny;
        }

        /// <summary>
        /// Same thresholds applied to one measurement, with no minimum taken.
        /// </summary>
        public Sprite GetSpriteForSingleDimension(float dimension)
        {
            if (dimension > 192f)
            {
                return Large;
            }

            if (dimension > 96f)
            {
                return Medium;
            }

            if (dimension > 48f)
            {
                return Small;
            }

            return Tiny;
        }
    }
}
