/* Stand-in for Windows' user32.dll, built as libuser32.dll.so beside SecurityConfigurator.exe so
   that Mono finds it: the calls the program makes. This desktop has no Windows window manager,
   so ShowWindowAsync changes nothing and answers that the window was not visible before. */
int ShowWindowAsync(void *hWnd, int nCmdShow)
{
    return 0;
}
