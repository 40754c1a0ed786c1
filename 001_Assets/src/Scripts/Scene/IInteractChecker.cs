using System;

// Блокирует взаимодействие с объектами сцены (для туториала) и сообщает о каждой проверке
public interface IInteractChecker
{
    event Action<string> notifyInteractionCheck;

    /// <summary>
    /// Blocks are kept per scene object name, and canInteract is checked by object name.
    /// </summary>
    void addBlock(string sceneObjectName);
    void removeBlock(string sceneObjectName);
    bool canInteract(string objectName);
}
