/*
 * Holds the current file tree and answers path lookups against it. LoadTree builds the tree
 * through IFileTreeBuilder under a one-slot semaphore and swaps in both the id map and the root.
 * Until the first load finishes, the FileTree getter throws, so lookups that reach it fail, except
 * TryGetNodeWithPath, which returns false. Paths split on both slash kinds, drop empty segments
 * and ignore a leading "." segment.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.FileTreeModule;

public class FileTreeManager : IFileTreeManager
{
    private readonly ILogger<FileTreeManager> _logger;
    private readonly IFileTreeBuilder _builder;
    private readonly SemaphoreSlim _fileTreeBuildLock = new(1, 1);

    private bool _isBuilt;

    public IDictionary<Guid, FileTreeNode> FileTreeNodes { get; private set; } = new Dictionary<Guid, FileTreeNode>();

    public FileTreeManager(IFileTreeBuilder builder, ILogger<FileTreeManager> logger)
    {
        _builder = builder;
        _logger = logger;
    }

    /// <summary>
    /// A placeholder root keeps the field non-null; the getter hides it until _isBuilt is set.
    /// </summary>
    private FileTreeNode _fileTree = FileTreeBuilder.GetRoot();

    public FileTreeNode FileTree
    {
        get
        {
            if (!_isBuilt)
                throw new InvalidOperationException("File Tree hasn't been constructed");
            return _fileTree;
        }
        private set => _fileTree = value;
    }

    public FileTreeDirectory GetLockerNode(string path)
    {
        var components = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

        if (string.IsNullOrEmpty(path) || (components != null && components.Length == 1 && components[0] == ".")) 
        {
            throw new InvalidOperationException($"Can't retrieve locker for root");
        }
        
        if (components[0] == ".")
            components = components[1..];
        
        // The first component names the locker, so "./Docs/a.txt" looks up "Docs" among the root's
        // children. If a file is found there, this throws instead of returning null.
        return FileTree.Children[components[0]] as FileTreeDirectory ??
               throw new InvalidOperationException("Locker node is defined as file instead of directory");
    }

    public bool TryGetLockerNode(string path, [NotNullWhen(true)] out FileTreeDirectory? node)
    {
        node = null;

        var components = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

        // Uses the same root rejection as GetLockerNode and also covers a path made only of
        // separators. A missing locker, or one that is a file, yields false.
        if (string.IsNullOrEmpty(path) || components.Length == 0 || (components != null && components.Length == 1 && components[0] == "."))
        {
            return false;
        }

        if (components[0] == ".")
            components = components[1..];

        if (!FileTree.Children.TryGetValue(components[0], out var n))
            return false;

        node = n as FileTreeDirectory;
        return node != null;
    }

    public FileTreeNode GetNodeWithPath(string path)
    {
        var components = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            
        if (string.IsNullOrEmpty(path) || path == "." || components.Length == 0)
        {
            return FileTree;
        }

        if (components[0] == ".")
            components = components[1..];
        
        // Walks one child per component from the root, so "Docs/a/b.txt" visits Docs, then a, then
        // b.txt. A missing component is not caught here.
        return components.Aggregate(FileTree, (current, component) => current.Children[component]);
    }

    public bool TryGetNodeWithPath(string path, [NotNullWhen(true)] out FileTreeNode? node)
    {
        // Any exception, including the one FileTree throws before the first load, becomes false
        // with a null node.
        try
        {
            var components = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            if (string.IsNullOrEmpty(path) || path == "." || components.Length == 0)
            {
                node = FileTree;
                return true;
            }

            if (components[0] == ".")
                components = components[1..];

            var current = FileTree;

            foreach (var component in components)
            {
                if (current.Children.TryGetValue(component, out var next))
                {
                    current = next;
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

    public async Task LoadTree()
    {
        using var _ = await _fileTreeBuildLock.LockAsync();

        if(!_isBuilt)
            _logger.LogInformation("Initializing file tree.");

        // Each call rebuilds from scratch, even after the first load. If Build throws, the
        // previous map, tree and flag stay in place because nothing has been assigned yet.
        FileTreeNodes = await _builder.Build();
        FileTree = FileTreeNodes[FileTreeConstants.ROOT_ID];
        _isBuilt = true;
    }
    
    public Dictionary<Guid, FileTreeNode> DeepCloneTree()
    {
        var newNodes = new Dictionary<Guid, FileTreeNode>();
        var stack = new Stack<FileTreeNode>();
            
        // The root is found by the empty Guid key; First throws if that key is absent.
        var root = FileTreeNodes.First(x => x.Key.Equals(Guid.Empty));
        
        stack.Push(root.Value);

        while (stack.Count > 0)
        {
            var origNode = stack.Pop();
            // The copy keeps the old Parent reference until it is remapped below, and starts with
            // an empty Children map to refill.
            var newNode = origNode with { Children = new() };
            
            newNodes.Add(origNode.Id, newNode);
            if(newNode.Parent is not null)
            {
                // Depth-first order pops every parent before its children, so the parent's copy is
                // already in newNodes. The child is keyed by the file name of its path.
                newNode.Parent = newNodes[newNode.Parent.Id];
                var key = Path.GetFileName(newNode.Path);
                newNode.Parent.Children[key] = newNode;
            }

            foreach (var child in origNode.Children)
            {
                stack.Push(child.Value);
            }
        }
        
        return newNodes;
    }
}
