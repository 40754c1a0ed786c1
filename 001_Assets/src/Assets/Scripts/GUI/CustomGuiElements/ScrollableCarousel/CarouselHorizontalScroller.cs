using GameGUI.Carousel;

namespace GameGUI
{
    // Горизонтальная прокрутка карусели: столбцы идут слева направо
    public class CarouselHorizontalScroller : CarouselScroller
    {
        public override bool isVertical { get { return false; } }
    }
}
