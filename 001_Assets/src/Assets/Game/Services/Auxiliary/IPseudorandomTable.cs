namespace Game.Auxiliary {
    public interface IPseudorandomTable {
        /// <summary>
        /// Создает новый генератор случайных чисел
        /// </summary>
        /// <param name="seed">Сид (Если сид один использоваться будет одна и таблица), если сид = 0, генератор случайных чисел рандомится внутренними средствами</param>
        IRandom getRandomizer(int seed = 0);
    }

    /// <summary>
    /// next returns a double. Scale it before using it as an index or count.
    /// </summary>
    public interface IRandom {
        /// <summary>
        /// Инициализация генератора случайных чисел
        /// </summary>
      	void init(int seed);
        /// <summary>
        /// Возвращает случайное число от 0 до 1
        /// </summary>
        double next();
    }

}
