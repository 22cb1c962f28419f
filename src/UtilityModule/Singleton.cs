/*
 * Keeps one static Instance per closed type T. The first object to Awake claims it, later
 * duplicates destroy their whole GameObject, and the holder clears it on destroy.
 */
using UnityEngine;

namespace UtilityModule {
 //unity3d.com/learn/tutorials/topics/scripting/singletons?playlist=17141
 public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

   public static T Instance { get; private set; }

   /// <summary>
   /// Subclasses that override this or OnDestroy must call base, or registering and clearing are
   /// skipped.
   /// </summary>
   protected virtual void Awake() {
     if (Instance == null) {
       Instance = this as T;

     }
     else if (Instance != this) {
       Destroy(gameObject);
     }
   }

   protected virtual void OnDestroy() {
     if (Instance == this as T) {
       Instance = null;
     }
   }
 }
}
