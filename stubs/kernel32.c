/*
 * Stand-in for the part of the Windows heap API (kernel32.dll) that src/NativeMethods.cs calls,
 * for running the library under Mono where there is no Windows. The build compiles it with cc on
 * non-Windows systems, and kernel32.dll.config maps kernel32.dll to it. There is one heap, the
 * process heap, on top of the C library's allocator; each block keeps its requested size in a
 * header in front of it, for HeapSize and for zero-filling what HeapReAlloc adds.
 */
#include <stdlib.h>
#include <string.h>

#define HEAP_ZERO_MEMORY 0x00000008

/* Two words keep the block after the header as aligned as malloc's own blocks. */
typedef struct { size_t size; size_t unused; } header;

static int process_heap;

void *GetProcessHeap(void) { return &process_heap; }

/* The process heap can't be destroyed, and it is the only heap. */
int HeapDestroy(void *heap) { return 0; }

void *HeapAlloc(void *heap, unsigned int flags, int bytes)
{
    header *h = (flags & HEAP_ZERO_MEMORY) ? calloc(1, sizeof *h + bytes) : malloc(sizeof *h + bytes);
    if (h == NULL)
        return NULL;
    h->size = (size_t)bytes;
    return h + 1;
}

void *HeapReAlloc(void *heap, unsigned int flags, void *block, int bytes)
{
    header *h = (header *)block - 1;
    size_t old = h->size;
    h = realloc(h, sizeof *h + bytes);
    if (h == NULL)
        return NULL;
    if ((flags & HEAP_ZERO_MEMORY) && (size_t)bytes > old)
        memset((char *)(h + 1) + old, 0, (size_t)bytes - old);
    h->size = (size_t)bytes;
    return h + 1;
}

int HeapFree(void *heap, unsigned int flags, void *block)
{
    free((header *)block - 1);
    return 1;
}

int HeapSize(void *heap, unsigned int flags, const void *block)
{
    return (int)((const header *)block - 1)->size;
}

void RtlZeroMemory(void *destination, size_t length) { memset(destination, 0, length); }
