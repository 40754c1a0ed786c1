// Вид затемнения экрана (FadePanelElement): простое или виньеткой; сложное затемнение - виньетка
public enum FadeMode
{
	Simple,
	Vignette,
	Complex = Vignette,
}
