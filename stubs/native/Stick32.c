/* Stand-in for the joystick driver Stick32.dll, a device that isn't here. The sticks come from a
 * text file named by the environment variable STICK32_STATE, read at each call: line n is stick
 * n, "active buttons-mask axis1 ... axis8". No file, or no line: the stick is not active.
 * TAWS.exe.config maps the decorated Windows names (INIT@0, ...) onto these functions. */
#include <stdio.h>
#include <stdlib.h>

typedef struct { int active, buttons; float axis[8]; } stick;

static stick read_stick(int n)
{
	stick s = {0};
	const char *path = getenv("STICK32_STATE");
	FILE *f = path ? fopen(path, "r") : NULL;
	char line[512];
	if (!f) return s;
	for (int i = 0; fgets(line, sizeof line, f); i++)
		if (i == n) {
			sscanf(line, "%d %i %f %f %f %f %f %f %f %f", &s.active, &s.buttons, &s.axis[0], &s.axis[1],
			       &s.axis[2], &s.axis[3], &s.axis[4], &s.axis[5], &s.axis[6], &s.axis[7]);
			break;
		}
	fclose(f);
	return s;
}

void Init(void) {}
void JoyStart(void) {}
void JoyStop(void) {}

int IsStickActive(int n)
{
	return read_stick(n).active;
}

int GetStickButtons(int n)
{
	stick s = read_stick(n);
	return s.active ? s.buttons : 0;
}

int GetStickAxis(int n, float *a1, float *a2, float *a3, float *a4, float *a5, float *a6, float *a7, float *a8)
{
	stick s = read_stick(n);
	float *out[8] = {a1, a2, a3, a4, a5, a6, a7, a8};
	for (int i = 0; i < 8; i++) *out[i] = s.axis[i];
	return s.active;
}
