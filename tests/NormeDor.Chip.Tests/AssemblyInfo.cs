using Xunit;

// The program's settings (AppCfg.Cfg, CreateWaferPie, AppCfg.ImgWriter) are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
