/*
 * A Unity component whose Awake runs no code when the object loads.
 */
using UnityEngine;

namespace BrateVo.DotRike.Game
{
    public class DiagnosticsBehaviour : MonoBehaviour
    {
        void Awake()
        {
        }
    }
}
