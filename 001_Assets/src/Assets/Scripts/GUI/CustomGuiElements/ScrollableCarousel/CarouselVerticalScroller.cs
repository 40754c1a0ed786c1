namespace GameGUI.Carousel
{
    // Вертикальная прокрутка карусели: ряды идут сверху вниз
    public class CarouselVerticalScroller : CarouselScroller
    {
        public override bool isVertical { get { return true; } }
    }
}
