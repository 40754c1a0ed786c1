/*
 * Registers the table under IPseudorandomTable and fills 1024 doubles from a fixed-seed Random, so
 * every instance holds the same values. Each randomizer shares that array and walks it from a
 * start index derived from its seed, wrapping at the end.
 */
using System;
using Core;

namespace Game.Auxiliary {
    public class PseudorandomTableServiceInitializer : IServiceInitializer {
        public void registerServices(IIoC ioc) {
            ioc.register<IPseudorandomTable, PseudorandomTable>();
        }
    }

    /// <summary>
    /// Таблица случайных чисел: генераторы с одним сидом проходят таблицу с одного места (одна последовательность),
    /// сид 0 - место выбирается случайно.
    /// </summary>
    public class PseudorandomTable : IPseudorandomTable {
        private const int TableSize = 1024;
        private const int TableSeed = 20170101;

        private readonly double[] _table = new double[TableSize];

        public PseudorandomTable() {
            var random = new Random(TableSeed);
            for (int i = 0; i < TableSize; i++) {
                _table[i] = random.NextDouble();
            }
        }

        public IRandom getRandomizer(int seed = 0) {
            IRandom randomizer = new TableRandom(_table);
            // Seed 0 picks a random start from 1 to 1023, because Next excludes its upper bound.
            randomizer.init(seed == 0 ? new Random().Next(1, TableSize) : seed);
            return randomizer;
        }

        private class TableRandom : IRandom {
            private readonly double[] _table;
            private int _index;

            public TableRandom(double[] table) {
                _table = table;
            }

            public void init(int seed) {
                // For example, seed 1030 starts at 6 and seed -5 starts at 5.
                _index = Math.Abs(seed) % _table.Length;
            }

            public double next() {
                double value = _table[_index];
                // After index 1023 the walk wraps to 0, so values repeat every 1024 calls.
                _index = (_index + 1) % _table.Length;
                return value;
            }
        }
    }
}
