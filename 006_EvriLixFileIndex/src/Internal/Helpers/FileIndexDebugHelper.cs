using EvriLix.FileIndex.Abstract;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Models;
using EvriLix.Core.Extensions;
using System.Diagnostics;

namespace EvriLix.FileIndex.Internal.Helpers
{
    internal static class FileIndexDebugHelper
    {
        [Conditional("DEBUG")]
        public static void PrintLockerFileChanges(LockerFileChanges changes)
        {
#if DEBUG
            changes.AddedFiles.ForEach(f => LockerLogger.Info("="));
#endif
        }

        [Conditional("DEBUG")]
        public static void PrintIndexFiles(IndexFile[] files)
        {
            files.ForEach(f => LockerLogger.Info("+ FOUND: " +
                                                 f.RelativePath
                                                 + " type: " + f.ItemType
                                                 + " status: " + f.Status));
        }

        [Conditional("DEBUG")]
        public static void PrintLockerTree(ILockerFileTree tree)
        {
#if DEBUG
            PrintLockerTree("TREE: ", tree);
#endif
        }

        [Conditional("DEBUG")]
        public static void PrintLockerTree(string title, ILockerFileTree tree)
        {
#if DEBUG
            LockerLogger.Info($"\n{title}");
            PrintLockerNode(tree.Root, "", " ");
            LockerLogger.Info("\n");
#endif
        }

        [Conditional("DEBUG")]
        private static void PrintLockerNode(LockerTreeNode currentNode, string indentPrefix, string rootPrefix)
        {
            for (var index = 0; index < currentNode.ChildNodes.Count; index++)
            {
                var childNode = currentNode.ChildNodes[index];
                bool isLastItem = IsLastItem(index, currentNode);
                LockerLogger.Info($"{rootPrefix}{(isLastItem ? "└── " : "├── ")} {(childNode == currentNode.Parent ? $"~{childNode.Name}~" : childNode.Name)}");
                PrintLockerNode(childNode, $"{indentPrefix}{(isLastItem ? "   " : "│  ")} ", indentPrefix);
            }

            for (var index = 0; index < currentNode.ChildLeaves.Count; index++)
            {
                var leaf = currentNode.ChildLeaves[index];
                bool isLastLeaf = IsLastLeaf(index, currentNode);
                LockerLogger.Info($"{rootPrefix}{(isLastLeaf && currentNode.ChildNodes.Count < 1 ? "└── " : "├── ")} {leaf.Name}");
            }
        }

        private static bool IsLastItem(int index, LockerTreeNode parentNode)
        {
            return index == parentNode.ChildNodes.Count - 1 && parentNode.ChildLeaves.Count < 1;
        }

        private static bool IsLastLeaf(int index, LockerTreeNode parentNode)
        {
            return index == parentNode.ChildLeaves.Count - 1;
        }
    }
}
