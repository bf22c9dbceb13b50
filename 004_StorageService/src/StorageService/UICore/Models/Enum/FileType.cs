/*
 * Lists file and drive kinds, numbered from 0 (Ai) to 25 (Zip) by declaration order, with Noimage
 * fixed apart at 100.
 */
namespace StorageService.UICore.Models.Enum;
public enum FileType {
    Ai,
    Email,
    Emptyfile,
    Etc,
    Excel,
    Exe,
    Flash,
    Gul,
    Hangul,
    Html,
    Image,
    Loading,
    Mp3,
    Mp4,
    Mydrive_link_inaccessible,
    Mydrive_normal,
    Mydrive_share,
    Mylink,
    Pdf,
    Ppt,
    Ps,
    Sharedrive_inaccessible,
    Sharedrive_normal,
    Txt,
    Word,
    Zip,
    Noimage = 100 // 에러 발생시 ImageIcon을 출력하기 위함
}
