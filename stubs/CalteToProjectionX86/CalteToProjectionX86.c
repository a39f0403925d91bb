/*
 * Stand-in for CalteToProjectionX86.dll, the native projection library that Proj4Extensionx86
 * calls through P/Invoke; the original build cannot be had. It keeps the three proj.4 entry
 * points that the C# declarations name and hands the work to PROJ through the proj.h API.
 * Built by Proj4Extension/Proj4Extension.csproj with gcc into a shared object whose file
 * name is exactly CalteToProjectionX86.dll, which Mono loads from beside the assembly.
 */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <proj.h>

#define RAD_TO_DEG 57.295779513082320876798154814105
#define DEG_TO_RAD 0.017453292519943295769236907684886

/* Joins the proj.4 parameters into one "+a=b +c=d" definition and makes a CRS of it;
 * NULL when PROJ refuses the definition. */
PJ *pj_init(int argc, char **args)
{
    size_t length = sizeof(" +type=crs");
    char *definition;
    PJ *crs;
    int i;

    for (i = 0; i < argc; i++)
        length += strlen(args[i]) + 2;
    definition = calloc(length, 1);
    if (definition == NULL)
        return NULL;
    for (i = 0; i < argc; i++)
    {
        strcat(definition, args[i][0] == '+' ? " " : " +");
        strcat(definition, args[i]);
    }
    strcat(definition, " +type=crs");
    crs = proj_create(PJ_DEFAULT_CTX, definition);
    free(definition);
    return crs;
}

void pj_free(PJ *crs)
{
    proj_destroy(crs);
}

static int is_geographic(PJ *crs)
{
    PJ_TYPE type = proj_get_type(crs);
    return type == PJ_TYPE_GEOGRAPHIC_2D_CRS || type == PJ_TYPE_GEOGRAPHIC_3D_CRS;
}

static void scale(double *values, int64_t count, double factor)
{
    int64_t i;
    for (i = 0; i < count; i++)
        values[i] *= factor;
}

/* Converts the points in place, with geographic coordinates in radians on both sides, as
 * proj.4 did; PROJ itself takes and gives degrees. Returns 0 on success. */
int pj_transform(PJ *src, PJ *dst, int64_t count, double *x, double *y, double *z)
{
    PJ *operation;
    int64_t i;
    int error;

    if (src == NULL || dst == NULL)
        return -1;
    operation = proj_create_crs_to_crs_from_pj(PJ_DEFAULT_CTX, src, dst, NULL, NULL);
    if (operation == NULL)
        return -1;
    if (is_geographic(src))
    {
        scale(x, count, RAD_TO_DEG);
        scale(y, count, RAD_TO_DEG);
    }
    proj_trans_generic(operation, PJ_FWD, x, sizeof(double), (size_t)count, y, sizeof(double), (size_t)count,
                       z, sizeof(double), z == NULL ? 0 : (size_t)count, NULL, 0, 0);
    error = proj_errno(operation);
    proj_destroy(operation);
    for (i = 0; i < count && error == 0; i++)
        if (x[i] == HUGE_VAL || y[i] == HUGE_VAL)
            error = -1;
    if (error == 0 && is_geographic(dst))
    {
        scale(x, count, DEG_TO_RAD);
        scale(y, count, DEG_TO_RAD);
    }
    return error;
}
