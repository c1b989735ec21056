/* Stand-in for the few kernel32.dll calls the suite makes (Linux has no kernel32): Mono loads this
 * libkernel32.so for DllImport("kernel32.dll").
 * GetUserGeoID / GetGeoInfo(GEO_ISO2): the nation set for this machine by the environment variable
 * KERNEL32_USER_GEO (a geo id such as 244, or a two-letter code such as US), from a short table of geo ids.
 * SetVolumeMountPoint / DeleteVolumeMountPoint: a volume is the folder named after its DeviceID
 * (\\?\Volume{...}\ -> Volume{...}) under the folder KERNEL32_VOLUMES; mounting makes the (empty)
 * mount folder a symlink to it, unmounting turns it back into an empty folder. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define GEOCLASS_NATION 16
#define GEO_ISO2 4
#define GEOID_NOT_AVAILABLE (-1)

static const struct { int id; const char *iso2; } geos[] = {
    { 12, "AU" }, { 32, "BR" }, { 39, "CA" }, { 45, "CN" }, { 84, "FR" }, { 94, "DE" },
    { 113, "IN" }, { 118, "IT" }, { 122, "JP" }, { 134, "KR" }, { 166, "MX" }, { 176, "NL" },
    { 203, "RU" }, { 217, "ES" }, { 221, "SE" }, { 223, "CH" }, { 242, "GB" }, { 244, "US" },
};
#define GEO_COUNT (sizeof(geos) / sizeof(geos[0]))

int GetUserGeoID(int geoClass)
{
    const char *nation = getenv("KERNEL32_USER_GEO");
    char *end;
    long id;
    size_t i;

    if (geoClass != GEOCLASS_NATION || nation == NULL || *nation == '\0')
        return GEOID_NOT_AVAILABLE;
    id = strtol(nation, &end, 10);
    if (*end == '\0')
        return (int)id;
    for (i = 0; i < GEO_COUNT; i++)
        if (strcasecmp(geos[i].iso2, nation) == 0)
            return geos[i].id;
    return GEOID_NOT_AVAILABLE;
}

/* Returns the characters written with the terminating null, 0 on failure (as kernel32). */
int GetGeoInfo(int geoId, int geoType, char *geoData, int cchData, int language)
{
    size_t i;

    (void)language;
    if (geoType != GEO_ISO2)
        return 0;
    for (i = 0; i < GEO_COUNT; i++)
    {
        if (geos[i].id != geoId)
            continue;
        if (geoData == NULL || cchData == 0)
            return 3;
        if (cchData < 3)
            return 0;
        strcpy(geoData, geos[i].iso2);
        return 3;
    }
    return 0;
}

/* A Windows path as a Unix one: backslashes to slashes, no trailing slash. */
static void unix_path(const char *path, char *out, size_t size)
{
    size_t n;

    snprintf(out, size, "%s", path);
    for (n = 0; out[n] != '\0'; n++)
        if (out[n] == '\\')
            out[n] = '/';
    while (n > 1 && out[n - 1] == '/')
        out[--n] = '\0';
}

int SetVolumeMountPoint(const char *volumeMountPoint, const char *volumeName)
{
    const char *volumes = getenv("KERNEL32_VOLUMES");
    char mountPoint[4096], name[1024], target[4096];
    const char *start;
    struct stat st;

    if (volumes == NULL || volumeMountPoint == NULL || volumeName == NULL)
        return 0;
    start = strncmp(volumeName, "\\\\?\\", 4) == 0 ? volumeName + 4 : volumeName;
    snprintf(name, sizeof(name), "%s", start);
    if (strlen(name) > 0 && name[strlen(name) - 1] == '\\')
        name[strlen(name) - 1] = '\0';
    snprintf(target, sizeof(target), "%s/%s", volumes, name);
    if (stat(target, &st) != 0 || !S_ISDIR(st.st_mode))
        return 0;
    unix_path(volumeMountPoint, mountPoint, sizeof(mountPoint));
    /* the mount folder must be an empty folder, as on Windows */
    if (rmdir(mountPoint) != 0 && errno != ENOENT)
        return 0;
    return symlink(target, mountPoint) == 0;
}

int DeleteVolumeMountPoint(const char *volumeMountPoint)
{
    char mountPoint[4096];
    struct stat st;

    if (volumeMountPoint == NULL)
        return 0;
    unix_path(volumeMountPoint, mountPoint, sizeof(mountPoint));
    if (lstat(mountPoint, &st) != 0 || !S_ISLNK(st.st_mode) || unlink(mountPoint) != 0)
        return 0;
    return mkdir(mountPoint, 0777) == 0;
}
