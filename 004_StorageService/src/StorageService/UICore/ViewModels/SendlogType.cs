/*
 * Two send-log levels: Trace is 0 and Info is 1.
 */
namespace StorageService.UICore.ViewModels;
public enum SendlogType {
    Trace, Info
}
