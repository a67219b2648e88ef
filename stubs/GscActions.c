/* Stand-in for GscActions.dll, the source system's native action library, which can't be had.
   It holds no catalogue of actions: an action is the plain text of ActionText.h, a match action
   the same text after the match marker "@". Only the functions GscActionsDLL.cs calls are here;
   handles are never freed, as the C# side frees none. */
#include <stdlib.h>
#include <string.h>
#include "ActionText.h"

typedef struct { char *text; } GscAction; /* the action's text as UTF-8, without a match marker */

static GscAction *new_action(const char *text, size_t length)
{
    GscAction *action = malloc(sizeof *action);
    action->text = malloc(length + 1);
    memcpy(action->text, text, length);
    action->text[length] = 0;
    return action;
}

/* Parses a (match) action from UTF-16 text; null for text that isn't one. */
void *GscAct_CreateFromTextBufferW(const uint16_t *buffer, uint32_t bufferSize, int32_t expectedClass, int32_t useUTF8Encoding, uint32_t *readChars)
{
    size_t length = 0, marker = 0, begin, end, i;
    char *utf8;
    GscAction *action;
    if (buffer == NULL) return NULL;
    while (length < bufferSize && buffer[length] != 0) length++;
    if (readChars != NULL) *readChars = (uint32_t)length;
    while (marker < length && action_is_space(buffer[marker])) marker++;
    if (marker < length && buffer[marker] == '@') buffer += marker + 1, length -= marker + 1;
    if (!action_text_span(buffer, length, &begin, &end)) return NULL;
    utf8 = malloc((end - begin) * 3 + 1);
    length = 0;
    for (i = begin; i < end; i++)
    {
        uint32_t c = buffer[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < end && buffer[i + 1] >= 0xDC00 && buffer[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (buffer[++i] - 0xDC00);
        if (c < 0x80) utf8[length++] = (char)c;
        else if (c < 0x800) { utf8[length++] = (char)(0xC0 | c >> 6); utf8[length++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { utf8[length++] = (char)(0xE0 | c >> 12); utf8[length++] = (char)(0x80 | (c >> 6 & 0x3F)); utf8[length++] = (char)(0x80 | (c & 0x3F)); }
        else { utf8[length++] = (char)(0xF0 | c >> 18); utf8[length++] = (char)(0x80 | (c >> 12 & 0x3F)); utf8[length++] = (char)(0x80 | (c >> 6 & 0x3F)); utf8[length++] = (char)(0x80 | (c & 0x3F)); }
    }
    action = new_action(utf8, length);
    free(utf8);
    return action;
}

/* The action of a match action, without its match marker. */
int32_t GscMatchAct_CreateActionFromTemplate(void *aMatchAction, void *aTemplate, void **result)
{
    GscAction *match = aMatchAction;
    *result = match == NULL ? NULL : new_action(match->text, strlen(match->text));
    return *result != NULL;
}

/* Writes the action's text as UTF-8 with a closing zero; false when it doesn't fit. */
int32_t GscAct_StoreToTextBufferA(void *aMessage, char *buffer, uint32_t bufferSize, int32_t outputAsPlainText, int32_t useUTF8Encoding, uint32_t *charsWritten)
{
    GscAction *action = aMessage;
    size_t length = action == NULL ? 0 : strlen(action->text);
    *charsWritten = 0;
    if (action == NULL || length + 1 > bufferSize) return 0;
    memcpy(buffer, action->text, length + 1);
    *charsWritten = (uint32_t)length;
    return 1;
}
