/*
 * Builds an ordered tree from a flat sequence of (level, value) pairs, such as an outline where
 * each entry carries its depth, and offers searches and walks over it. The public constructor
 * makes an unlabelled root at level 0. Add tracks the most recently added node in that root's last
 * field to decide where the next one goes. Nodes stays null until a node gets its first child, so
 * each walker checks it.
 */
using System;
using System.Collections.Generic;

namespace SelteTra
{
    partial class LevelTree<T> where T : IComparable
    {
        public LevelTree<T> Parent { get; }
        public T Value { get; }
        public int Level { get; }
        public List<LevelTree<T>> Nodes { get; private set; }

        public LevelTree()
        {
        }

        private LevelTree(LevelTree<T> parent, int level, T value)
        {
            Parent = parent;
            Level = level;
            Value = value;
        }

        LevelTree<T> last = null;
        /// <summary>
        /// Places each node relative to the previous one: the same level, or level 0, makes a
        /// sibling; a higher level makes a child; a lower level climbs to the nearest ancestor
        /// whose level is below it. Example: (1,A),(2,B),(3,C),(2,D) puts B under A, C under B, and
        /// D under A beside B.
        /// </summary>
        public void Add(int level, T value)
        {
            if (last == null)
            {
                last = new LevelTree<T>(this, level, value);
                getNodes().Add(last);
            }
            else if (level == 0 || level == last.Level)
            {
                var parent = last.Parent;
                var item = new LevelTree<T>(parent, level <= 0 ? last.Level : level, value);
                parent.getNodes().Add(item);
                last = item;
            }
            else if (level > last.Level)
            {
                var item = new LevelTree<T>(last, level, value);
                last.getNodes().Add(item);
                last = item;
            }
            else if (level < last.Level)
            {
                var parent = last.getParent(level);
                var item = new LevelTree<T>(parent, level, value);
                parent.getNodes().Add(item);
                last = item;
            }
        }

        /// <summary>
        /// Searches depth-first, checking this node before its children in order, and returns the
        /// first match. Comparison uses the node's Value.CompareTo, and a null value matches a null
        /// Value.
        /// </summary>
        public LevelTree<T> Find(T value)
        {
            if (value == null && Value == null || Value != null && Value.CompareTo(value) == 0)
                return this;
            else
            {
                LevelTree<T> res = null;
                if (Nodes != null)
                {
                    foreach (var node in Nodes)
                    {
                        res = node.Find(value);
                        if (res != null)
                            break;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Visits every node below this one (children and deeper), each before its own children.
        /// </summary>
        public void Foreach(Action<LevelTree<T>> action)
        {
            if (Nodes != null)
                foreach (var node in Nodes)
                {
                    action(node);
                    node.Foreach(action);
                }
        }

        /// <summary>
        /// Pre-order over this node and everything below it; the first false stops the whole walk
        /// and is returned.
        /// </summary>
        public bool EnumNodes(Func<LevelTree<T>, bool> action)
        {
            if (!action(this)) return false;
            if (Nodes != null)
                foreach (var node in Nodes)
                {
                    if (!node.EnumNodes(action))
                        return false;
                }
            return true;
        }

        /// <summary>
        /// Unlike EnumNodes, a false here skips only the children of the node that returned it.
        /// Siblings are still visited, and the result is false only when this node itself is
        /// rejected.
        /// </summary>
        public bool EnumLevels(Func<LevelTree<T>, bool> action)
        {
            if (!action(this)) return false;
            if (Nodes != null)
                foreach (var node in Nodes)
                {
                    node.EnumLevels(action);
                }
            return true;
        }

        /// <summary>
        /// Counts direct children only, not all descendants.
        /// </summary>
        public int CountOf()
        {
            if (Nodes == null) return 0;
            return Nodes.Count;
        }

        /// <summary>
        /// Checks this node first, then its ancestors; returns null when no node on the way up has
        /// exactly that level.
        /// </summary>
        public LevelTree<T> ParentLevel(int level)
        {
            if (Level == level)
                return this;
            else if (Parent != null)
                return Parent.ParentLevel(level);
            else
                return null;
        }

        /// <summary>
        /// details affects only this call: with it each child is tried in turn, but each is
        /// searched with details false, which follows first children only.
        /// </summary>
        public LevelTree<T> FirstLevel(int level, bool details = false)
        {
            if (Level == level)
                return this;
            else if (Nodes != null && Nodes.Count > 0)
            {
                if (details)
                {
                    foreach (var node in Nodes)
                    {
                        var res = node.FirstLevel(level);
                        if (res != null) return res;
                    }
                }
                else return Nodes[0].FirstLevel(level);
            }
            return null;
        }

        /// <summary>
        /// Without details this gives the last direct child; with details, the deepest node reached
        /// by always taking the last child. A node without children returns itself.
        /// </summary>
        public LevelTree<T> LastOf(bool details)
        {
            if (Nodes != null && Nodes.Count > 0)
                if (!details)
                    return Nodes[Nodes.Count - 1];
                else return Nodes[Nodes.Count - 1].LastOf(details);
            return this;
        }

        public LevelTree<T> FirstOf(bool details)
        {
            if (Nodes != null && Nodes.Count > 0)
                if (!details)
                    return Nodes[0];
                else return Nodes[0].FirstOf(details);
            return this;
        }

        private List<LevelTree<T>> getNodes()
        {
            if (Nodes == null)
                Nodes = new List<LevelTree<T>>();
            return Nodes;
        }

        /// <summary>
        /// Called on the last node; returns the nearest ancestor, starting from its parent, whose
        /// level is below level, or the root.
        /// </summary>
        private LevelTree<T> getParent(int level)
        {
            if (Parent == null)
                return this;
            else if (level > Parent.Level)
                return Parent;
            else
                return Parent.getParent(level);
        }

        public override string ToString()
        {
            return $"{Level}: {Value?.ToString() ?? "<empty>"}";
        }
    }
}
