/*
 * Stand-in for melsabex.NativeProfiler.dll, the native CLR profiler (outside this project; not on
 * this machine). It exports only the entry points the dynamic instrumentation path calls on its
 * way to storing a directive (AClassRedefinitionDelegate.doClassRedefinition and
 * DynamicPreAgentShim.addDynamicallyInstrumentedMethod) and around each call of an enclosing
 * method afterwards (DynamicInstrumentationMethodTracerShim), each doing the plain thing its
 * managed caller expects: the enter/leave hooks are a flag, class identifiers and method traces are
 * recorded (and printed on stderr) for the re-JIT the real profiler would request; nothing is
 * re-JIT-ed or hooked, so no call of a registered method is timed, and the trace data asked for
 * has no record (0). The other calls answer S_OK (0). Built as libmelsabex.NativeProfiler.so,
 * which Mono finds for DllImport("melsabex.NativeProfiler.dll") beside the assembly that declares it.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <pthread.h>

#define S_OK 0
#define E_OUTOFMEMORY ((int32_t) 0x8007000E)

/* A method whose calls are traced inside an enclosing method, as the agent registers it. */
typedef struct
{
	uint64_t classId;
	uint32_t methodToken;
	uint64_t enclosingClassId;
	uint32_t enclosingMethodToken;
} MethodTrace;

static pthread_mutex_t sLock = PTHREAD_MUTEX_INITIALIZER;
static int32_t sHooksOn = 0;
static uint64_t *sClassIds = NULL;
static size_t sClassCount = 0;
static MethodTrace *sTraces = NULL;
static size_t sTraceCount = 0;

/* turnON 1 switches the enter/leave hooks on, 0 off. */
int32_t Native_ToggleEnterLeaveFunctionHooks(int32_t turnON)
{
	pthread_mutex_lock(&sLock);
	sHooksOn = turnON != 0;
	pthread_mutex_unlock(&sLock);
	return S_OK;
}

/* The agent names each class id before it registers a trace in that class (className: a BSTR). */
int32_t Native_RegisterClassIdentifier(const uint16_t *className, uint64_t classId)
{
	int32_t hr = S_OK;
	size_t i;
	pthread_mutex_lock(&sLock);
	fprintf(stderr, "NativeProfilerStandIn: Native_RegisterClassIdentifier ");
	for (i = 0; className != NULL && className[i] != 0; i++)
	{
		fputc(className[i] < 128 ? className[i] : '?', stderr);
	}
	fprintf(stderr, " 0x%llx\n", (unsigned long long) classId);
	for (i = 0; i < sClassCount && sClassIds[i] != classId; i++)
	{
	}
	if (i == sClassCount)
	{
		uint64_t *grown = realloc(sClassIds, (sClassCount + 1) * sizeof(uint64_t));
		if (grown == NULL)
		{
			hr = E_OUTOFMEMORY;
		}
		else
		{
			sClassIds = grown;
			sClassIds[sClassCount++] = classId;
		}
	}
	pthread_mutex_unlock(&sLock);
	return hr;
}

/* Records the method for its re-JIT; the real profiler would request it here. */
int32_t Native_RegisterMethodTrace(uint64_t classId, uint32_t methodToken, uint64_t enclosingClassId, uint32_t enclosingMethodToken)
{
	int32_t hr = S_OK;
	MethodTrace *grown;
	pthread_mutex_lock(&sLock);
	fprintf(stderr, "NativeProfilerStandIn: Native_RegisterMethodTrace 0x%llx 0x%x in 0x%llx 0x%x\n", (unsigned long long) classId, methodToken, (unsigned long long) enclosingClassId, enclosingMethodToken);
	grown = realloc(sTraces, (sTraceCount + 1) * sizeof(MethodTrace));
	if (grown == NULL)
	{
		hr = E_OUTOFMEMORY;
	}
	else
	{
		sTraces = grown;
		sTraces[sTraceCount].classId = classId;
		sTraces[sTraceCount].methodToken = methodToken;
		sTraces[sTraceCount].enclosingClassId = enclosingClassId;
		sTraces[sTraceCount].enclosingMethodToken = enclosingMethodToken;
		sTraceCount++;
	}
	pthread_mutex_unlock(&sLock);
	return hr;
}

/* Entering and leaving a call of an enclosing method: the real profiler would start and stop
   timing the registered methods called on this thread; nothing is timed here. */
void Native_MarkEnteredEnclosingMethod(uint64_t classId, uint32_t enclosingMethodToken, int64_t startTime)
{
	(void) classId;
	(void) enclosingMethodToken;
	(void) startTime;
}

void Native_MarkExitEnclosingMethod(uint64_t classId, uint32_t enclosingMethodToken)
{
	(void) classId;
	(void) enclosingMethodToken;
}

/* The timed calls of the registered methods in the enclosing call (DIData records): none here. */
int32_t Native_GetTraceData(uint64_t classId, uint32_t enclosingMethodToken, void *records, int32_t size)
{
	(void) classId;
	(void) enclosingMethodToken;
	(void) records;
	(void) size;
	return 0;
}
