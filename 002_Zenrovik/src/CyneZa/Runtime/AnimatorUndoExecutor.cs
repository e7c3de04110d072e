/*
 * Three static helpers forward Animator edits to GameObjectDelegate: adding an Animator to a
 * transform's GameObject, destroying an Animator, and recording one under the label "Update
 * Avatar".
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
  public class AnimatorUndoExecutor
  {
    public static void CreateAnimator(Transform transform)
    {
      GameObjectDelegate.AddComponent(transform.gameObject, typeof(Animator));
    }

    public static void RemoveAnimator(Animator animator)
    {
      GameObjectDelegate.DestroyObject(animator);
    }

    public static void RecordAvatar(Animator animator)
    {
      GameObjectDelegate.RecordObject(animator, "Update Avatar");
    }
  }
}
