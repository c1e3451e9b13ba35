/*
 * Static shortcuts that play the game's sound effects through AudioManager by file name. The move,
 * meld and slide sounds splice a number from velleza's Random.Int into the name, so repeated calls
 * pick among numbered variants of the same effect.
 */
using velleza;

namespace gin
{
    public static class Audio
    {
        public static void CardShuffle() {
            
            AudioManager.PlayEffect("3-Kart_Karma.mp3", 1);
        }

        public static void CardMove() {

            AudioManager.PlayEffect("5-Kart_" + velleza.util.Random.Int(1, 5) + "_kucuk.mp3");
        }

        public static void CardMeld() {

            AudioManager.PlayEffect("10-" + "Kart_" + velleza.util.Random.Int(1, 5) + "_Layoff.mp3");
        }

        public static void Jackpot() {

            AudioManager.PlayEffect("stinger.mp3");
        }

        public static void CardSlam()
        {
            AudioManager.PlayEffect("Kart_Slam.mp3");
        }

        public static void RunSet()
        {
            AudioManager.PlayEffect("6-Seri-Olusturma-Basari.mp3");
        }
        
        public static void CardSlide()
        {
            AudioManager.PlayEffect("Kart_slide_" + velleza.util.Random.Int(1, 3) + ".mp3");
        }
    }
}
