/*
 * Declares one void request for FAQ links; it returns nothing to the caller.
 */
namespace StorageService.UICore.Services.Interface;

public interface IFaqPipeService {
    void RequestFaqLinks();
}
