/*
 * Pools instances of a prefab under a parent Transform and hands out their T1 components.
 * GetEnoughItems reuses existing instances, creates more as needed and hides the surplus. Pool and
 * GameObjects grow together, so index i in both refers to the same object, which SetItemActive
 * relies on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UtilityModule
{
    public class LayoutObjectPool<T1>
    {
        public GameObject ItemPrefab;

        public Transform TransformParent;

        public Transform HierarchyMarker;

        public List<T1> Pool;

        public List<T1> ActiveItems;

        public List<GameObject> GameObjects;

        public LayoutObjectPool(GameObject prefab, Transform parent, Transform hierarchyMarker = null)
        {
            ItemPrefab = prefab;
            TransformParent = parent;
            HierarchyMarker = hierarchyMarker;
            Pool = new List<T1>();
            ActiveItems = new List<T1>();
            GameObjects = new List<GameObject>();
        }

        public List<T1> GetEnoughItems(int itemCount)
        {
            // Rebuilt on every call. Pooled items fill the first slots, and CreateGameObject
            // appends any new ones itself.
            ActiveItems.Clear();
            for (int i = 0; i < itemCount; i++)
            {
                if (i < Pool.Count)
                {
                    ActiveItems.Add(Pool[i]);
                    // Example: with 3 pooled and a request for 5, items 0 to 2 are reactivated and
                    // two are created. A later request for 2 hides items 2 to 4.
                    SetItemActive(shouldSetActive: true, i);
                    continue;
                }

                CreateGameObject();
            }
            for (int j = itemCount; j < Pool.Count; j++)
            {
                SetItemActive(shouldSetActive: false, j);
            }

            return ActiveItems;
        }

        public virtual GameObject CreateGameObject()
        {
            //Create an instance prefab
            GameObject obj = Object.Instantiate(ItemPrefab, TransformParent);

            //Update sibling index so things are in the right order
            if (HierarchyMarker != null)
            {
                // Places the new object after the marker and all earlier pool items. With the
                // marker at sibling index 4 and 2 items pooled, the new object goes to index 7.
                // Pool.Count is read before the Add below.
                int index = HierarchyMarker.transform.GetSiblingIndex() + 1 + Pool.Count;
                obj.transform.SetSiblingIndex(index);
            }

            GameObjects.Add(obj);
            Pool.Add(obj.GetComponent<T1>());
            // Registers the new component as active, so GetEnoughItems does not add it again.
            ActiveItems.Add(Pool[Pool.Count - 1]);
            return obj;
        }

        public virtual void SetItemActive(bool shouldSetActive, int indexOfItem)
        {
            GameObjects[indexOfItem].SetActive(shouldSetActive);
        }

        /// <summary>
        /// Empties the three lists. No Destroy is called, so the instantiated objects stay under
        /// TransformParent.
        /// </summary>
        public void Clear()
        {
            Pool.Clear();
            ActiveItems.Clear();
            GameObjects.Clear();
        }
    }

    
}
