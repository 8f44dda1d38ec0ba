namespace NormeDor.Chip
{
    /// <summary>
    /// The pose pair that places a model-space region on a die: the model pose the region was
    /// drawn at, and the match pose plus the region's offsets. Angles are in radians.
    /// </summary>
    public class TransInfo
    {
        public double ModelRow { get; set; }
        public double ModelCol { get; set; }
        public double ModelAngle { get; set; }
        public double MatchRow { get; set; }
        public double MatchCol { get; set; }
        public double MatchAngle { get; set; }
    }
}
