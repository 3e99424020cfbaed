/*
 * Builds a text dump of each scene SceneManager counts: the scene name on its own line, then its
 * objects walked depth first with two spaces of indent per level.
 */
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WelneLio.Diagnostics
{
    public static class HierarchyDumper
    {
        /// <summary>
        /// 読み込まれているシーンとそのオブジェクトの名前を、階層の深さでインデントして1行ずつ出力する
        /// </summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                sb.AppendLine(scene.name);
                // A scene that is not loaded still lists its name, but its objects are not walked.
                if (!scene.isLoaded)
                {
                    continue;
                }
                foreach (var root in scene.GetRootGameObjects())
                {
                    // Roots start at depth 1, so they sit two spaces under the scene name.
                    Dump(root.transform, 1, sb);
                }
            }
            return sb.ToString();
        }

        private static void Dump(Transform transform, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).AppendLine(transform.name);
            foreach (Transform child in transform)
            {
                Dump(child, depth + 1, sb);
            }
        }
    }
}
