using System;
using UnityEngine;

namespace Framework {
 // Small trick to store scenes in the inspector
 [Serializable]
 public class SceneReference
 {
   [SerializeField] private string m_ScenePath;

   /// <summary>
   /// Example: "Assets/Scenes/MainScene.unity" gives "MainScene"; folder and extension are dropped.
   /// </summary>
   public string SceneName => System.IO.Path.GetFileNameWithoutExtension(this.m_ScenePath);

   public string ScenePath => this.m_ScenePath;
 }
}
