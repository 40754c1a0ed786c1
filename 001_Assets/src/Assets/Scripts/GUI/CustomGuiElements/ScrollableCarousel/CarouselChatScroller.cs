using GameGUI.Carousel;

namespace GameGUI
{
    // Прокрутка чата: сообщения идут рядами сверху вниз, новое - первым
    public class CarouselChatScroller : CarouselScroller
    {
        public override bool isVertical { get { return true; } }
    }
}
