using Newtonsoft.Json;

namespace NormeDor.Chip
{
    /// <summary>
    /// The program's settings, read from the recipe folder's config file into Cfg, and the
    /// product in use. Cfg and CurrProduct are never null: both start with defaults.
    /// </summary>
    public class AppCfg
    {
        public static AppCfg Cfg { get; set; } = new AppCfg();

        /// <summary>
        /// The background writer of NG crops; it queues only while running.
        /// </summary>
        public static ImgWriter ImgWriter { get; } = new ImgWriter();

        /// <summary>
        /// Keeps the candidates, flaws and regions of every check for display.
        /// </summary>
        public bool showTest { get; set; }
        /// <summary>
        /// Runs every check of a region even after one has found a defect.
        /// </summary>
        public bool procAll { get; set; }
        /// <summary>
        /// Saves a crop of every NG die.
        /// </summary>
        public bool saveReport { get; set; }

        [JsonIgnore]
        public ProductInfo CurrProduct { get; set; } = new ProductInfo();
    }
}
