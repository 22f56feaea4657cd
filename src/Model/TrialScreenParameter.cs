using MinoDor.Model.TipScreen;

namespace MinoDor.Model.TrialScreen
{
    /// <summary>
    /// Parameters of the trial screens: those of the tip screens plus the trial's days and an
    /// optional translation key for the introduction.
    /// </summary>
    public class TrialScreenParameter : TipScreenParameter
    {
        public int MaxDays { get; set; }
        public int DaysLeft { get; set; }
        public string OptionalIntroductionKey { get; set; }
    }
}
