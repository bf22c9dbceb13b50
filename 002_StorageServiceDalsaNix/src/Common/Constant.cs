/*
 * Holds the application's shared string constants, currently one mutex name.
 */
namespace StorageService.DalsaNix.Common
{
    static class Constant
    {
        /// <summary>
        /// 애플리케이션 Mutex
        /// </summary>
        public const string ApplicationMutexName = @"DalsaNix_UI_LW_Mutex";


    }
}
