/*
 * Base for sub-models of a GameModel, which are attached and initialized together in two passes.
 */
using System.Collections.Generic;

namespace BrateVo.DotRike.Game
{
    public abstract class ChildModelBase
    {
        GameModel _parent;

        protected internal GameModel Parent { get { return _parent; } private set { _parent = value; } }

        /// <summary>
        /// 初期化の際に親が設定された後呼ばれる。
        /// 親が存在しない子は生成時点で初期化が行われるが、親がある場合遅延して呼ぶ必要がある。
        /// </summary>
        protected virtual void Initialize()
        {

        }

        /// <summary>
        /// Sets every parent first, then calls each Initialize in argument order, so any Initialize
        /// can already reach its siblings through Parent. The same array is returned.
        /// </summary>
        public static IEnumerable<ChildModelBase> Initialize(GameModel parent, params ChildModelBase[] children)
        {
            foreach (var child in children)
            {
                child.Parent = parent;
            }
            foreach (var child in children)
            {
                child.Initialize();
            }

            return children;
        }
    }
}
