using System.Collections.Generic;
using System.Linq;

namespace gin.table {
    public static class CardSorter {
        static Card Find(List<Card> cards, int no) {
            return cards.Find(c => c.No == no);
        }

        public static IEnumerable<Card> FindRuns(List<int> sortedNos, List<Card> cards) {
            var runs = new List<Card>();
            for (int i = 0, j; i < sortedNos.Count; i = j) {
                for (j = i + 1; j < sortedNos.Count && sortedNos[j] == sortedNos[j - 1] + 1 && sortedNos[j] / 13 == sortedNos[i] / 13; j++) {
                }
                if (j - i >= 3) {
                    runs.AddRange(sortedNos.GetRange(i, j - i).Select(no => Find(cards, no)));
                }
            }
            return runs;
        }

        public static IEnumerable<Card> FindSets(List<int> sortedNos, List<Card> cards) {
            return sortedNos.GroupBy(no => no % 13).Where(g => g.Count() >= 3).SelectMany(g => g).Select(no => Find(cards, no));
        }

        public static List<Card> Sort(List<Card> cards) {
            var result = HandEvaluator.SeperatePers(cards.ConvertAll(c => c.No));
            var sorted = new List<Card>();
            result.pers.ForEach(per => per.ForEach(no => sorted.Add(Find(cards, no))));
            result.deadWood.ForEach(no => sorted.Add(Find(cards, no)));
            return sorted;
        }
    }
}
