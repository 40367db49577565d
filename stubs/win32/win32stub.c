/*
 * STAND-IN for the Windows system DLLs that the code calls through DllImport, for Mono on
 * Linux (mapped with <dllmap> in ZALVARO.exe.config). Not part of the product.
 *   kernel32: GetPrivateProfileString, WritePrivateProfileString (INI files, Windows format)
 *   user32:   PostMessage (handed to Mono's own WinForms queue, XplatUI.PostMessage)
 *   ws2_32:   WSAGetLastError (the last socket error as a Winsock code)
 */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <mono/jit/jit.h>
#include <mono/metadata/debug-helpers.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

typedef struct { char **v; int n; } Lines;

static char *unix_path(const char *p)
{
    char *s = strdup(p), *c;
    for (c = s; *c; c++) if (*c == '\\') *c = '/';
    return s;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static Lines read_lines(const char *file)
{
    Lines l = { NULL, 0 };
    char buf[8192];
    char *path = unix_path(file);
    FILE *f = fopen(path, "r");
    free(path);
    if (!f) return l;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        l.v = realloc(l.v, sizeof(char *) * (l.n + 1));
        l.v[l.n++] = strdup(buf);
    }
    fclose(f);
    return l;
}

static void free_lines(Lines *l)
{
    int i;
    for (i = 0; i < l->n; i++) free(l->v[i]);
    free(l->v);
}

/* index of the [section] line, or -1 */
static int find_section(Lines *l, const char *sec)
{
    int i;
    for (i = 0; i < l->n; i++) {
        char tmp[8192], *t;
        strcpy(tmp, l->v[i]);
        t = trim(tmp);
        if (*t == '[' && t[strlen(t) - 1] == ']') {
            t[strlen(t) - 1] = 0;
            if (strcasecmp(trim(t + 1), sec) == 0) return i;
        }
    }
    return -1;
}

static int is_section(const char *s)
{
    while (isspace((unsigned char)*s)) s++;
    return *s == '[';
}

/* index of the key line inside the section starting at sec, or -1; *end gets the section end */
static int find_key(Lines *l, int sec, const char *key, int *end)
{
    int i, found = -1;
    for (i = sec + 1; i < l->n && !is_section(l->v[i]); i++) {
        char tmp[8192], *eq;
        strcpy(tmp, l->v[i]);
        eq = strchr(tmp, '=');
        if (found < 0 && eq && *trim(tmp) != ';') {
            *eq = 0;
            if (strcasecmp(trim(tmp), key) == 0) found = i;
        }
    }
    *end = i;
    return found;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *out, unsigned int size, const char *file)
{
    Lines l = read_lines(file);
    const char *val = def ? def : "";
    char tmp[8192];
    int sec, end, k;
    unsigned int n;
    if (size == 0) { free_lines(&l); return 0; }
    sec = section ? find_section(&l, section) : -1;
    if (sec >= 0 && key && (k = find_key(&l, sec, key, &end)) >= 0) {
        strcpy(tmp, strchr(l.v[k], '=') + 1);
        val = trim(tmp);
    } else if (val != tmp) {
        strncpy(tmp, val, sizeof tmp - 1);
        tmp[sizeof tmp - 1] = 0;
        val = trim(tmp);
    }
    n = strlen(val);
    if (n > size - 1) n = size - 1;
    memcpy(out, val, n);
    out[n] = 0;
    free_lines(&l);
    return n;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    Lines l = read_lines(file);
    int sec, k, end, i;
    char line[8192], *path;
    FILE *f;
    if (!section) { free_lines(&l); return 0; }
    sec = find_section(&l, section);
    if (sec < 0 && key && value) {
        l.v = realloc(l.v, sizeof(char *) * (l.n + 1));
        snprintf(line, sizeof line, "[%s]", section);
        l.v[l.n++] = strdup(line);
        sec = l.n - 1;
    }
    if (sec >= 0) {
        k = key ? find_key(&l, sec, key, &end) : -1;
        if (!key) {                           /* delete the whole section */
            find_key(&l, sec, "", &end);
            for (i = sec; i < end; i++) { free(l.v[i]); l.v[i] = NULL; }
        } else if (!value) {                  /* delete the key */
            if (k >= 0) { free(l.v[k]); l.v[k] = NULL; }
        } else {
            snprintf(line, sizeof line, "%s=%s", key, value);
            if (k >= 0) { free(l.v[k]); l.v[k] = strdup(line); }
            else {
                l.v = realloc(l.v, sizeof(char *) * (l.n + 1));
                memmove(l.v + end + 1, l.v + end, sizeof(char *) * (l.n - end));
                l.v[end] = strdup(line);
                l.n++;
            }
        }
    }
    path = unix_path(file);
    f = fopen(path, "w");
    free(path);
    if (!f) { free_lines(&l); return 0; }
    for (i = 0; i < l.n; i++) if (l.v[i]) fprintf(f, "%s\r\n", l.v[i]);
    fclose(f);
    free_lines(&l);
    return 1;
}

int PostMessage(int hWnd, int msg, int wParam, int lParam)
{
    static MonoMethod *post = NULL;
    void *args[4];
    void *h = (void *)(long)hWnd, *w = (void *)(long)wParam, *lp = (void *)(long)lParam;
    MonoObject *ret;
    if (!post) {
        MonoImage *img = mono_image_loaded("System.Windows.Forms");
        MonoClass *cls = img ? mono_class_from_name(img, "System.Windows.Forms", "XplatUI") : NULL;
        MonoMethodDesc *d = mono_method_desc_new(":PostMessage(intptr,System.Windows.Forms.Msg,intptr,intptr)", 1);
        post = cls ? mono_method_desc_search_in_class(d, cls) : NULL;
        mono_method_desc_free(d);
        if (!post) return 0;
    }
    args[0] = &h; args[1] = &msg; args[2] = &w; args[3] = &lp;
    ret = mono_runtime_invoke(post, NULL, args, NULL);
    return ret ? *(unsigned char *)mono_object_unbox(ret) : 0;
}

int WSAGetLastError(void)
{
    int e = errno;
    if (e == 0) return 0;
    if (e == EAGAIN || e == EWOULDBLOCK) return 10035;
    if (e == EINPROGRESS) return 10036;
    return 10000 + e;
}
