/*
 * Stand-in for the maker's native recognition engine (TestDll.dll / TestDll_old.dll).
 * It recognizes no marks: each page carries a QR code, decoded with zbarimg, whose text is
 *   line 1: "new" or "old", line 2: the return code (1, -1, -2), then the result text
 * exactly as the callers parse it. A page without a QR code is a blank page (-2, empty result).
 * Every token of the result that names an image file is written into savePath as a copy of the
 * page, standing for the engine's cut-outs. OpenPDF/SavePDFPage hand on to pdfinfo/pdftoppm.
 * Strings arrive as UTF-16; '\' in paths is taken as '/'.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <errno.h>
#include <fcntl.h>
#include <sys/wait.h>

#define BIG 65536

static char g_pdf[4096];

/* UTF-16 in, UTF-8 out, backslashes turned into slashes. */
static void from_utf16(const uint16_t *in, char *out, size_t cap)
{
    size_t n = 0;
    while (in && *in && n + 4 < cap) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

/* UTF-8 in, UTF-16 out; returns the number of UTF-16 units written. */
static int to_utf16(const char *in, uint16_t *out, int cap)
{
    const unsigned char *s = (const unsigned char *)in;
    int n = 0;
    while (*s && n + 2 < cap) {
        uint32_t c = *s++;
        if (c >= 0xF0) { c = ((c & 7) << 18) | ((s[0] & 0x3F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F); s += 3; }
        else if (c >= 0xE0) { c = ((c & 15) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0) { c = ((c & 31) << 6) | (s[0] & 0x3F); s += 1; }
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 + (c >> 10); out[n++] = 0xDC00 + (c & 0x3FF); }
        else out[n++] = (uint16_t)c;
    }
    out[n] = 0;
    return n;
}

/* Runs argv, collects its standard output into out (may be NULL); returns the exit code. */
static int run(char *const argv[], char *out, size_t cap)
{
    int fd[2];
    if (pipe(fd) != 0) return -1;
    pid_t pid = fork();
    if (pid < 0) return -1;
    if (pid == 0) {
        dup2(fd[1], 1);
        dup2(open("/dev/null", O_WRONLY), 2);
        close(fd[0]);
        close(fd[1]);
        execvp(argv[0], argv);
        _exit(127);
    }
    close(fd[1]);
    size_t n = 0;
    ssize_t r;
    char sink[4096];
    /* The host runtime's signals may interrupt the calls: EINTR is retried. */
    while ((r = read(fd[0], out && n + 1 < cap ? out + n : sink, out && n + 1 < cap ? cap - 1 - n : sizeof sink)) != 0) {
        if (r < 0) {
            if (errno == EINTR) continue;
            break;
        }
        if (out && n + 1 < cap) {
            /* NUL bytes (e.g. a UTF-16 title in pdfinfo's output) become spaces, so the whole
               output stays searchable as one string. */
            for (size_t i = n; i < n + (size_t)r; i++)
                if (out[i] == 0) out[i] = ' ';
            n += (size_t)r;
        }
    }
    close(fd[0]);
    if (out) out[n] = 0;
    int status = 0;
    /* A host that reaps its children itself leaves ECHILD: the output then decides. */
    while (waitpid(pid, &status, 0) < 0)
        if (errno != EINTR) return 0;
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

/* Decodes the page's QR code; returns 0 when there is none. */
static int read_code(const char *page, char *text, size_t cap)
{
    char *argv[] = { "zbarimg", "--raw", "-q", (char *)page, NULL };
    if (run(argv, text, cap) != 0 || text[0] == 0) return 0;
    size_t n = strlen(text);
    if (n && text[n - 1] == '\n') text[n - 1] = 0;
    return 1;
}

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb"), *out = in ? fopen(to, "wb") : NULL;
    char buf[65536];
    size_t r;
    if (!out) { if (in) fclose(in); return 0; }
    while ((r = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, r, out);
    fclose(in);
    fclose(out);
    return 1;
}

static int is_image_name(const char *t)
{
    size_t n = strlen(t);
    return n > 4 && (!strcasecmp(t + n - 4, ".jpg") || !strcasecmp(t + n - 4, ".png") || !strcasecmp(t + n - 4, ".tif"));
}

static int recog(const uint16_t *szFileName, const uint16_t *savePath, uint16_t *result, int32_t *len)
{
    static char page[4096], dir[4096], text[BIG], tokens[BIG], target[8192];
    from_utf16(szFileName, page, sizeof page);
    from_utf16(savePath, dir, sizeof dir);
    int code = -2;
    const char *res = "";
    if (read_code(page, text, sizeof text)) {
        char *l2 = strchr(text, '\n');
        char *l3 = l2 ? strchr(l2 + 1, '\n') : NULL;
        if (l2) code = atoi(l2 + 1);
        res = l3 ? l3 + 1 : "";
    }
    size_t dn = strlen(dir);
    if (dn && dir[dn - 1] != '/') strcat(dir, "/");
    strcpy(tokens, res);
    for (char *t = strtok(tokens, "#|"); t; t = strtok(NULL, "#|")) {
        if (is_image_name(t)) {
            snprintf(target, sizeof target, "%s%s", dir, t);
            copy_file(page, target);
        }
    }
    /* The callers' buffers hold 50000 characters. */
    *len = to_utf16(res, result, 50000);
    return code;
}

int RecogDigits(const uint16_t *szFileName, const uint16_t *savePath, uint16_t *result, int32_t *len)
{
    return recog(szFileName, savePath, result, len);
}

int RecogDigits_old(const uint16_t *szFileName, const uint16_t *savePath, uint16_t *result, int32_t *len)
{
    return recog(szFileName, savePath, result, len);
}

unsigned char IsNewDaTiKa(const uint16_t *szFileName)
{
    static char page[4096], text[BIG];
    from_utf16(szFileName, page, sizeof page);
    return read_code(page, text, sizeof text) && strncmp(text, "new", 3) == 0 && (text[3] == '\n' || text[3] == 0);
}

int OpenPDF(const uint16_t *szFileName)
{
    static char info[BIG];
    from_utf16(szFileName, g_pdf, sizeof g_pdf);
    char *argv[] = { "pdfinfo", g_pdf, NULL };
    if (run(argv, info, sizeof info) != 0) return 0;
    char *p = strstr(info, "\nPages:");
    return p ? atoi(p + 7) : (strncmp(info, "Pages:", 6) == 0 ? atoi(info + 6) : 0);
}

int SavePDFPage(int32_t nPage, int32_t nDpi, const uint16_t *szFileName)
{
    char out[4096], prefix[4096], num[16], dpi[16], made[4200];
    from_utf16(szFileName, out, sizeof out);
    strcpy(prefix, out);
    char *dot = strrchr(prefix, '.'), *slash = strrchr(prefix, '/');
    if (dot && (!slash || dot > slash)) *dot = 0;
    snprintf(num, sizeof num, "%d", nPage + 1);
    snprintf(dpi, sizeof dpi, "%d", nDpi);
    char *argv[] = { "pdftoppm", "-jpeg", "-r", dpi, "-f", num, "-l", num, "-singlefile", g_pdf, prefix, NULL };
    run(argv, NULL, 0);
    snprintf(made, sizeof made, "%s.jpg", prefix);
    if (access(made, F_OK) != 0) return 0;
    if (strcmp(made, out) != 0 && rename(made, out) != 0) return 0;
    return 1;
}
