using System;

namespace GameGUI
{
    // Шаг медиатора окон (окно боя, босса, встречи...): сообщает, что пора к следующему шагу
    public interface IGUIMediatorState
    {
        event Action onNext;
    }
}
