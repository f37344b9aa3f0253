/* Stand-in for the pthreads-win32 DLL, which Linux doesn't have. The system's own pthreads need no
   per-process attach or detach, so both functions do nothing. */
void pthread_win32_process_attach_np(void) {
}

void pthread_win32_process_detach_np(void) {
}
