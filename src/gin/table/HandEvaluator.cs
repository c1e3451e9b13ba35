using System.Collections.Generic;
using System.Linq;

namespace gin.table {
    public static class HandEvaluator {
        public class Result {
            public List<List<int>> pers = new List<List<int>>();
            public List<int> deadWood = new List<int>();
        }

        public static int GetCardScore(int no) {
            int rank = no % 13 + 1;
            return rank > 10 ? 10 : rank;
        }

        public static Result SeperatePers(List<int> cards) {
            var sorted = new List<int>(cards);
            sorted.Sort();

            var melds = new List<List<int>>();
            for (int i = 0; i < sorted.Count; i++) {
                for (int j = i + 1; j < sorted.Count && sorted[j] == sorted[j - 1] + 1 && sorted[j] / 13 == sorted[i] / 13; j++) {
                    if (j - i >= 2) {
                        melds.Add(sorted.GetRange(i, j - i + 1));
                    }
                }
            }

            for (int rank = 0; rank < 13; rank++) {
                var same = sorted.FindAll(c => c % 13 == rank);
                if (same.Count >= 3) {
                    melds.Add(same);
                }
                for (int k = 0; same.Count == 4 && k < 4; k++) {
                    var set = new List<int>(same);
                    set.RemoveAt(k);
                    melds.Add(set);
                }
            }

            var masks = melds.ConvertAll(m => m.Aggregate(0L, (mask, c) => mask | 1L << c));
            var best = new List<int>();
            int bestScore = -1;
            Search(melds, masks, 0, 0L, 0, new List<int>(), best, ref bestScore);

            var result = new Result();
            long used = 0;
            best.ForEach(i => {
                result.pers.Add(melds[i]);
                used |= masks[i];
            });
            result.deadWood = sorted.FindAll(c => (used & 1L << c) == 0);
            return result;
        }

        static void Search(List<List<int>> melds, List<long> masks, int from, long used, int score, List<int> chosen, List<int> best, ref int bestScore) {
            if (score > bestScore) {
                bestScore = score;
                best.Clear();
                best.AddRange(chosen);
            }

            for (int i = from; i < melds.Count; i++) {
                if ((used & masks[i]) != 0) {
                    continue;
                }
                chosen.Add(i);
                Search(melds, masks, i + 1, used | masks[i], score + melds[i].Sum(GetCardScore), chosen, best, ref bestScore);
                chosen.RemoveAt(chosen.Count - 1);
            }
        }
    }
}
