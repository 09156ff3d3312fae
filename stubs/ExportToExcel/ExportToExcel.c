/*
 * Stand-in for ExportToExcel.dll, the maker's native export component, which cannot be had here.
 * 001's Export calls GenerateChart with the path of the open log file (the CSV that 003 loads and
 * 004 exports) and its Fahrenheit flag. This writes, beside that file, a file of the same name
 * with ".xml": an XML spreadsheet (SpreadsheetML 2003, which Excel opens) with a title row naming
 * the temperature unit, then one row per CSV line, numbers as Number cells. No chart is made and
 * Excel is not started; it returns quietly whatever happens.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <wchar.h>

#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#define WINAPI
typedef int BOOL;
#endif

static FILE *open_path(const wchar_t *path, int write)
{
#ifdef _WIN32
    return _wfopen(path, write ? L"wb" : L"rb");
#else
    char name[4096];
    if (wcstombs(name, path, sizeof name) >= sizeof name)
        return NULL;
    return fopen(name, write ? "wb" : "rb");
#endif
}

static int is_number(const char *text)
{
    char *end;
    if (*text == '\0' || strspn(text, "0123456789+-.eE") != strlen(text))
        return 0;
    strtod(text, &end);
    return *end == '\0';
}

static void write_cell(FILE *out, const char *text)
{
    if (is_number(text))
    {
        fprintf(out, "<Cell><Data ss:Type=\"Number\">%s</Data></Cell>", text);
        return;
    }
    fputs("<Cell><Data ss:Type=\"String\">", out);
    for (; *text; text++)
    {
        if (*text == '&')
            fputs("&amp;", out);
        else if (*text == '<')
            fputs("&lt;", out);
        else if (*text == '>')
            fputs("&gt;", out);
        else
            fputc(*text, out);
    }
    fputs("</Data></Cell>", out);
}

EXPORT void WINAPI GenerateChart(const wchar_t *fileName, BOOL bGenChartWithFahrenheit)
{
    size_t length = wcslen(fileName);
    const wchar_t *dot = wcsrchr(fileName, L'.');
    wchar_t *xmlName = malloc((length + 5) * sizeof(wchar_t));
    char *field = malloc(1);
    size_t used = 0, size = 1;
    int c, inRow = 0;
    unsigned char bom[3];
    FILE *in, *out;

    in = open_path(fileName, 0);
    if (dot != NULL && wcspbrk(dot, L"\\/") == NULL)
        length = dot - fileName;
    wmemcpy(xmlName, fileName, length);
    wcscpy(xmlName + length, L".xml");
    out = in != NULL ? open_path(xmlName, 1) : NULL;
    if (out != NULL)
    {
        /* 004 writes UTF-8 with a byte order mark; other loggers write single-byte text */
        int utf8 = fread(bom, 1, 3, in) == 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF;
        if (!utf8)
            rewind(in);
        fprintf(out, "<?xml version=\"1.0\" encoding=\"%s\"?>\n<?mso-application progid=\"Excel.Sheet\"?>\n", utf8 ? "UTF-8" : "ISO-8859-1");
        fputs("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n", out);
        fputs("<Worksheet ss:Name=\"Log\">\n<Table>\n", out);
        fprintf(out, "<Row><Cell><Data ss:Type=\"String\">Temperature unit: &#176;%c</Data></Cell></Row>\n", bGenChartWithFahrenheit ? 'F' : 'C');
        while ((c = fgetc(in)) != EOF)
        {
            if (c == '\r')
                continue;
            if (c == ',' || c == '\n')
            {
                if (!inRow)
                    continue;
                field[used] = '\0';
                write_cell(out, field);
                used = 0;
                if (c == '\n')
                {
                    fputs("</Row>\n", out);
                    inRow = 0;
                }
                continue;
            }
            if (!inRow)
            {
                fputs("<Row>", out);
                inRow = 1;
            }
            if (used + 1 >= size)
                field = realloc(field, size *= 2);
            field[used++] = (char)c;
        }
        if (inRow)
        {
            field[used] = '\0';
            write_cell(out, field);
            fputs("</Row>\n", out);
        }
        fputs("</Table>\n</Worksheet>\n</Workbook>\n", out);
        fclose(out);
    }
    if (in != NULL)
        fclose(in);
    free(xmlName);
    free(field);
}
