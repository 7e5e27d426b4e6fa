/*
 * Keeps an in-memory tree of file and directory nodes built by an IFileTreeBuilder, and resolves
 * paths separated by slashes or backslashes against it. LoadTree replaces the Guid-keyed node
 * dictionary and the root while holding a single-slot semaphore, then marks the tree as built.
 * Until then the FileTree getter throws, so the non-Try lookups fail and TryGetNodeWithPath
 * returns false. To resolve a path, the code splits it into name components, drops a leading ".",
 * and lets each name select a child of the current node. DeepCloneTree copies the current node
 * dictionary into a detached tree.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.FileTreeModule.Constants;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Filters;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using OneOf;

namespace EvriLix.FileTreeModule.Services;

 /// <inheritdoc cref="IFileTreeManager"/>
 public class FileTreeManager : IFileTreeManager
 {
     private readonly IFileTreeBuilder _builder;
     private readonly ILogger<FileTreeManager> _logger;
     /// <summary>
     /// The semaphore has a single slot, so rebuilds in LoadTree run one at a time.
     /// </summary>
     private readonly SemaphoreSlim _fileTreeBuildLock = new(1, 1);
     private bool _isBuilt;

     /// <summary>
     /// This placeholder root is never returned, because the getter throws until LoadTree sets
     /// _isBuilt.
     /// </summary>
     private FileTreeNode _fileTree = FileTreeBuilder.GetRoot();

     /// <summary>
     /// Initializes new instance of the <see cref="FileTreeManager"/> class
     /// </summary>
     public FileTreeManager(IFileTreeBuilder builder, ILogger<FileTreeManager> logger)
     {
         _builder = builder;
         _logger = logger;
     }

     /// <inheritdoc/>
     public IDictionary<Guid, FileTreeNode> FileTreeNodes { get; private set; } = new Dictionary<Guid, FileTreeNode>();

     /// <inheritdoc/>
     public FileTreeNode FileTree
     {
         get
         {
             if (!_isBuilt)
             {
                 throw new InvalidOperationException("File Tree hasn't been constructed");
             }
             return _fileTree;
         }
         private set => _fileTree = value;
     }

     /// <inheritdoc/>
     public FileTreeDirectory GetLockerNode(string path)
     {
         // The locker is the first-level child of the root named by the first component; for
         // example "./docs/a.txt" splits to [".", "docs", "a.txt"], the "." is dropped, and
         // root.Children["docs"] is returned.
         var components =
             path.Split(new[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);

         // An empty path or a bare "." names the root itself, which has no locker.
         if (string.IsNullOrEmpty(path) || components is { Length: 1 } &&
             components[0] == ".")
         {
             throw new InvalidOperationException("Can't retrieve locker for root");
         }

         if (components[0] == ".")
         {
             components = components[1..];
         }

         // The indexer throws if no child has that name, and a child that is not a directory
         // becomes null through the as-cast and is rejected.
         return FileTree.Children[components[0]] as
                FileTreeDirectory ??
                throw new InvalidOperationException(
                    "Locker node is defined as file instead of directory");
     }

     /// <inheritdoc/>
     public bool TryGetLockerNode(string path,
         [NotNullWhen(returnValue: true)]
         out FileTreeDirectory? node)
     {
         node = null;
         var components =
             path.Split(new[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);

         // Resolution matches GetLockerNode, but the root, a missing child and a non-directory
         // child all give false with node left null.
         if (string.IsNullOrEmpty(path) || components is { Length: 1 } &&
             components[0] == ".")
         {
             return false;
         }

         if (components[0] == ".")
         {
             components = components[1..];
         }

         if (!FileTree.Children.TryGetValue(components[0], out var foundNode))
         {
             return false;
         }

         node = foundNode as
                FileTreeDirectory;

         return node != null;
     }

     /// <inheritdoc/>
     public FileTreeNode GetNodeWithPath(string path)
     {
         var components =
             path.Split(new[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);

         // This compares the raw path, so "./" passes through: it splits to ["."], the "." is
         // stripped, and Aggregate over no components returns the root seed.
         if (string.IsNullOrEmpty(path) ||
             path == ".")
         {
             return FileTree;
         }

         if (components[0] == ".")
         {
             components = components[1..];
         }

         // Walks one child per component starting at the root; a missing name throws from the
         // indexer.
         return components.Aggregate(
             FileTree,
             (current, component) => current.Children[component]);
     }

     /// <inheritdoc/>
     public bool TryGetNodeWithPath(string path,
         [NotNullWhen(returnValue: true)]
         out FileTreeNode? node)
     {
         // The catch turns any failure, including FileTree throwing before LoadTree, into false.
         try
         {
             var components =
                 path.Split(new[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);

             if (string.IsNullOrEmpty(path) ||
                 path == ".")
             {
                 node = FileTree;
                 return true;
             }

             if (components[0] == ".")
             {
                 components = components[1..];
             }

             var current = FileTree;
             foreach (var component in components)
             {
                 if (current.Children.TryGetValue(component, out var child))
                 {
                     current = child;
                 }
                 else
                 {
                     node = null;
                     return false;
                 }
             }
             node = current;
             return true;
         }
         catch (Exception)
         {
             node = null;
             return false;
         }
     }

     /// <inheritdoc/>
     public async Task LoadTree()
     {
         using (await _fileTreeBuildLock.LockAsync())
         {
             // The message is logged only for the first build; later calls rebuild the same way
             // without it.
             if (!_isBuilt)
             {
                 _logger.LogInformation("Initializing file tree.");
             }

             FileTreeNodes = await _builder.Build();
             // _isBuilt is set only after both assignments succeed, so a failed Build or a missing
             // ROOT_ID leaves the flag unchanged.
             FileTree = FileTreeNodes[FileTreeConstants.ROOT_ID];
             _isBuilt = true;
         }
     }

     /// <inheritdoc/>
     public Dictionary<Guid, FileTreeNode> DeepCloneTree()
     {
         Dictionary<Guid, FileTreeNode> clonedNodesDict = new();
         var stack = new Stack<FileTreeNode>();
         // Starts from the node stored under Guid.Empty; First throws if there is none.
         var root = FileTreeNodes.First(x => x.Key.Equals(Guid.Empty));

         stack.Push(root.Value);

         while (stack.Count > 0)
         {
             var node = stack.Pop();

             // The record copy shares its other members with the source node, including Parent,
             // which still points into the source tree until it is relinked below.
             var clonedNode = node with
             {
                 Children = new Dictionary<string, FileTreeNode>(),
             };

             // Add throws if two reached nodes share an Id.
             clonedNodesDict.Add(node.Id, clonedNode);

             // A parent is popped and cloned before its children are pushed, so its clone is
             // already in the dictionary here; the child is stored under the last segment of its
             // own Path.
             if (clonedNode.Parent is not null)
             {
                 clonedNode.Parent = clonedNodesDict[clonedNode.Parent.Id];
                 var childName = Path.GetFileName(clonedNode.Path);
                 clonedNode.Parent.Children[childName] = clonedNode;
             }

             foreach (var child in node.Children)
             {
                 stack.Push(child.Value);
             }
         }

         return clonedNodesDict;
     }
 }
