/* Stand-in for the reporting engine: the Windows API user32.dll LoadString, which callers of the engine declare
 * with [DllImport("user32.dll")]. Built into libuser32standin.so; the engine hands it the managed function that
 * answers from the stand-in's string table (User32StandIn.cs). */
typedef int (*load_string_callback)(void *instance, unsigned int id, unsigned short *buffer, int buffer_max);

static load_string_callback callback;

void SetLoadStringCallback(load_string_callback function)
{
    callback = function;
}

int LoadStringW(void *instance, unsigned int id, unsigned short *buffer, int buffer_max)
{
    return callback ? callback(instance, id, buffer, buffer_max) : 0;
}

int LoadString(void *instance, unsigned int id, unsigned short *buffer, int buffer_max)
{
    return LoadStringW(instance, id, buffer, buffer_max);
}
