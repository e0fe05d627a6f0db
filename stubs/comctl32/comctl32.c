/* Stand-in for the five drag-image calls of comctl32.dll that the console imports. It draws no
 * drag image; the drag and drop itself is WinForms' and works. Built as libcomctl32.so. */
#define API __attribute__((visibility("default")))

API int ImageList_BeginDrag(void *list, int index, int x, int y) { (void)list; (void)index; (void)x; (void)y; return 1; }
API void ImageList_EndDrag(void) {}
API int ImageList_DragEnter(void *window, int x, int y) { (void)window; (void)x; (void)y; return 1; }
API int ImageList_DragMove(int x, int y) { (void)x; (void)y; return 1; }
API int ImageList_DragLeave(void *window) { (void)window; return 1; }
