/*
 * Tracks scene object names that are blocked from interaction. The list is null when empty.
 * canInteract tells listeners about every check, whether or not it is blocked. A name added twice
 * must be removed twice, because List.Remove drops one occurrence.
 */
using System;
using System.Collections.Generic;

public class InteractChecker : IInteractChecker
{
    
    List<string> _blockInteractWith;

    public event Action<string> notifyInteractionCheck;

    public void addBlock(string sceneObjectName)
    {
        _blockInteractWith = _blockInteractWith ?? new List<string>();
        _blockInteractWith.Add(sceneObjectName);
    }

    public void removeBlock(string sceneObjectName)
    {
        if (_blockInteractWith == null)
            return;

        _blockInteractWith.Remove(sceneObjectName);
        if (_blockInteractWith.Count == 0)
            _blockInteractWith = null;
    }

    public bool canInteract(string objectName)
    {
        var canInteract = (_blockInteractWith == null) || !_blockInteractWith.Contains(objectName);

        if (notifyInteractionCheck != null)
            notifyInteractionCheck(objectName);

        return canInteract;
    }

}
