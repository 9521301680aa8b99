/*
 * Converts between 4x4 matrices and position, rotation and scale, with degree/radian helpers and
 * two geometric tests. evaluateMatrix is the main path: it swaps y and z with the cached
 * ICE-to-Unity matrix, extractVectorsFromMatrixIncludingNegativeScale splits out translation,
 * column lengths and a LookRotation Euler guess, and reconstructMatrixUsingDeterminant tries sign
 * flips until a rebuilt matrix matches within 0.001. evaluateMatrix then folds one negative scale
 * back to positive and reports it. Both swap matrices are built once by calculateMatrices and
 * shared through static fields.
 */
using System;
using UnityEngine;

/// <summary>
/// TransformationUtilities contains conversion and transformation utilities for
/// ICE/CAVE/Unity.
/// </summary>
public static class TransformationUtilities
{
    /// <summary>
    /// Reads column 3, where Unity keeps translation; TranslationMatrix(new Vector3(1, 2, 3)) gives
    /// back (1, 2, 3).
    /// </summary>
    public static Vector3 ExtractTranslationFromMatrix(ref Matrix4x4 matrix)
    {
        Vector3 translate;
        translate.x = matrix.m03;
        translate.y = matrix.m13;
        translate.z = matrix.m23;
        return translate;
    }

    /// <summary>
    /// Only the directions of columns 2 and 1 are used, so positive per-axis scale does not change
    /// the result; a mirrored basis cannot be held by a quaternion and comes back as a proper
    /// rotation.
    /// </summary>
    public static Quaternion ExtractRotationFromMatrix(ref Matrix4x4 matrix)
    {
        Vector3 forward;
        forward.x = matrix.m02;
        forward.y = matrix.m12;
        forward.z = matrix.m22;

        Vector3 upwards;
        upwards.x = matrix.m01;
        upwards.y = matrix.m11;
        upwards.z = matrix.m21;

        return Quaternion.LookRotation(forward, upwards);
    }

    /// <summary>
    /// Decompose the matrix down to position rotation and scale.
    /// </summary>
    public static void DecomposeMatrix(ref Matrix4x4 matrix, out Vector3
        localPosition, out Quaternion localRotation, out Vector3 localScale)
    {
        // Uses the raw matrix without the ICE-to-Unity swap; a mirrored basis shows up only as a
        // negative x scale.
        localPosition = ExtractTranslationFromMatrix(ref matrix);
        localRotation = ExtractRotationFromMatrix(ref matrix);
        localScale = ExtractScaleFromMatrix(matrix);
    }

    /// <summary>Returns angle in radians given angle in degrees.</summary>
    public static float ToRadians(float degrees)
    {
        // The arithmetic runs in double and is narrowed to float at the end; 180 degrees gives
        // about 3.14159.
        return (float)(degrees * Math.PI / 180.0);
    }

    /// <summary>Returns a Vector3 where each element is an angle in radians
    /// given angle in degrees.</summary>
    public static Vector3 ToRadians(Vector3 degrees)
    {
        return new Vector3(ToRadians(degrees.x), ToRadians(
            degrees.y), ToRadians(degrees.z));
    }

    /// <summary>Returns angle in degrees given angle in radians.</summary>
    public static float ToDegrees(float radians)
    {
        return (float)(radians * 180 / Math.PI);
    }

    /// <summary>
    /// Returns a Vector3 where each element is an angle in degrees given angle
    /// in radians.
    /// </summary>
    public static Vector3 ToDegrees(Vector3 radians)
    {
        return new Vector3(ToDegrees(radians.x), ToDegrees(radians.y),
            ToDegrees(radians.z));
    }

    public static void evaluateMatrix(Matrix4x4 matrix, out Vector3 translation, out Vector3 rotation, out Vector3 scale)
    {
        bool throwAwayNegativeScale;
        Vector3 throwAwayNegateScale;
        evaluateMatrix(matrix, out translation, out rotation, out scale, out throwAwayNegativeScale, out throwAwayNegateScale);
    }

    /// <summary>
    /// Rotation comes out as Euler degrees. When the scale product is negative, the first negative
    /// component in x, y, z order is marked -1 in negateScale and flipped, so (-1, 1, 1) becomes
    /// (1, 1, 1) with negateScale (-1, 1, 1). If all three are negative, only x is flipped. A zero
    /// product counts as not negative.
    /// </summary>
    public static void evaluateMatrix(Matrix4x4 matrix, out Vector3 translation, out Vector3 rotation, out Vector3 scale, out bool negativeScale, out Vector3 negateScale)
    {
        // Left-multiplying swaps rows 1 and 2 of matrix, so translation and every basis column
        // have y and z exchanged before decomposition.
        Matrix4x4 ICEToUnity = getICEToUnityMatrix();
        // The swap is itself a mirror, so a pure ICE rotation arrives here with determinant -1 and
        // goes through the negative-scale search.
        extractVectorsFromMatrixIncludingNegativeScale(ICEToUnity * matrix, out translation, out rotation, out scale);
        negativeScale = false;
        negateScale = Vector3.one;
        float mul = scale.x * scale.y * scale.z;
        if (mul < 0.0f)
        {
            negativeScale = true;
            if (scale.x < 0.0f)
            {
                negateScale.x = -1.0f;
            }
            else if (scale.y < 0.0f)
            {
                negateScale.y = -1.0f;
            }
            else if (scale.z < 0.0f)
            {
                negateScale.z = -1.0f;
            }
        }
        scale.x *= negateScale.x;
        scale.y *= negateScale.y;
        scale.z *= negateScale.z;
    }

    public static void transformICEToUnity(ref Vector3 point)
    {
        Matrix4x4 ICEToUnity = TransformationUtilities.getICEToUnityMatrix();
        // For example, ICE (1, 2, 3) becomes Unity (1, 3, 2).
        point = ICEToUnity.MultiplyPoint(point);
    }
    /// <summary>
    /// Cached y/z swap; read it through getICEToUnityMatrix so that it has been built.
    /// </summary>
    static Matrix4x4 ICEToUnity;
    static Matrix4x4 UnityToICE;

    private static void calculateMatrices()
    {
        // The build runs only on the first call, and the matrices never change afterwards.
        if (!initializedMatrices)
        {
            //conversion from ice to unity
            ICEToUnity = new Matrix4x4();
            // Rows 1 and 2 are exchanged identity rows, so Unity y takes ICE z and Unity z takes
            // ICE y.
            ICEToUnity.SetRow(0, new Vector4(1, 0, 0, 0));
            ICEToUnity.SetRow(1, new Vector4(0, 0, 1, 0));
            ICEToUnity.SetRow(2, new Vector4(0, 1, 0, 0));
            ICEToUnity.SetRow(3, new Vector4(0, 0, 0, 1));

            UnityToICE = Matrix4x4.Inverse(ICEToUnity);

            initializedMatrices = true;
        }
    }

    public static Matrix4x4 getUnityToICEMatrix()
    {
        calculateMatrices();
        return UnityToICE;
    }


    public static Matrix4x4 getICEToUnityMatrix()
    {
        calculateMatrices();
        return ICEToUnity;
    }

    private static bool initializedMatrices = false;

    public static readonly Quaternion IdentityQuaternion = Quaternion.identity;
    public static readonly Matrix4x4 IdentityMatrix = Matrix4x4.identity;

    /// <summary>
    /// Rotation is in Euler degrees, the same form as evaluateMatrix outputs, so those three values
    /// can be passed straight in; all values are applied in the parent's local space.
    /// </summary>
    public static void setTransformFromVectors(Transform transform, Vector3 translation, Vector3 rotation, Vector3 scale)
    {
        transform.localScale = scale;
        transform.localRotation = Quaternion.Euler(rotation);
        transform.localPosition = translation;
    }

    /// <summary>
    /// Use this when you need to violate the laws of scale and use negative scaled object. You can calculate the proper
    /// scale by making a test Matrix4x4.TRS(Vector3 t, Quaternion r, Vector3 s). NOTE: This function is VERY slow and should only be called infrequently.
    /// Deprecated.
    /// </summary>
    [Obsolete("SetTransformFromMatrix is deprecated, please use evaluateMatrix instead.")]
    public static void SetTransformFromMatrix(Transform transform, Matrix4x4 matrix, bool scanForNegativeScale = false)
    {
        Vector3 translate = ExtractTranslationFromMatrix(ref matrix);
        Quaternion rotate = ExtractRotationFromMatrix(ref matrix);
        Vector3 scale = ExtractScaleFromMatrix(matrix);
        if (!scanForNegativeScale)
        {
            transform.localPosition = translate;
            transform.localRotation = rotate;
            transform.localScale = scale;
            return;
        }
        float minSAD = float.MaxValue;
        Vector3? bestOption = null;
        // Tries all eight sign combinations of the scale. Each one rebuilds a TRS matrix with the
        // same translation and rotation, and the combination whose entries differ least from the
        // input is kept.
        foreach (float xScale in new float[] { scale.x, -scale.x })
        {
            foreach (float yScale in new float[] { scale.y, -scale.y })
            {
                foreach (float zScale in new float[] { scale.z, -scale.z })
                {
                    Vector3 newScale = new Vector3(xScale, yScale, zScale);
                    Matrix4x4 newMatrix = Matrix4x4.TRS(translate, rotate, newScale);
                    float sad = calculateMatrixSAD(matrix, newMatrix);
                    // Strict less-than keeps the earliest combination on ties; the first one tried
                    // is the unflipped scale.
                    if (sad < minSAD)
                    {
                        bestOption = newScale;
                        minSAD = sad;
                    }
                }
            }
        }

        transform.localPosition = translate;
        transform.localRotation = rotate;
        transform.localScale = bestOption.Value;
    }

    public static float calculateMatrixSAD(Matrix4x4 m1, Matrix4x4 m2)
    {
        float diff0 = calculateVector4SAD(m1.GetColumn(0), m2.GetColumn(0));
        float diff1 = calculateVector4SAD(m1.GetColumn(1), m2.GetColumn(1));
        float diff2 = calculateVector4SAD(m1.GetColumn(2), m2.GetColumn(2));
        float diff3 = calculateVector4SAD(m1.GetColumn(3), m2.GetColumn(3));
        return diff0 + diff1 + diff2 + diff3;
    }

    public static float calculateVector4SAD(Vector4 v1, Vector4 v2)
    {
        return Math.Abs(v2.x - v1.x) + Math.Abs(v2.y - v1.y) + Math.Abs(v2.z - v1.z) + Math.Abs(v2.w - v1.w);
    }

    public static Matrix4x4 TranslationMatrix(Vector3 offset)
    {
        Matrix4x4 mat = IdentityMatrix;
        mat.m03 = offset.x;
        mat.m13 = offset.y;
        mat.m23 = offset.z;
        return mat;
    }

    ///<summary>
    /// Extracts scale from the matrix
    /// </summary>
    private static Vector3 ExtractScaleFromMatrix(Matrix4x4 matrix)
    {
        // Column lengths give the scale. If the cross of columns 0 and 1 does not point along
        // column 2, the basis is mirrored and x is negated. Example: scale (1, 1, -1) gives cross
        // (0, 0, 1) against column 2 direction (0, 0, -1), so the result is (-1, 1, 1).
        Vector3 scale = new Vector3(matrix.GetColumn(0).magnitude, matrix.GetColumn(1).magnitude, matrix.GetColumn(2).magnitude);
        if (Vector3.Cross((Vector3)matrix.GetColumn(0), (Vector3)matrix.GetColumn(1)).normalized !=
           (Vector3)matrix.GetColumn(2).normalized)
        {
            scale.x *= -1;
        }
        return scale;
    }

    ///<summary>
    // Extracts scale from the matrix
    // Code from: https://forum.unity3d.com/threads/how-do-i-get-a-matrix4x4-to-return-scaling-values-that-i-pass-into-it.121966/
    /// </summary>
    private static Vector3 ExtractPositiveScaleFromMatrix(Matrix4x4 matrix)
    {
        // Magnitudes are never negative, so mirroring is lost here and must be recovered from the
        // determinant.
        return new Vector3(matrix.GetColumn(0).magnitude, matrix.GetColumn(1).magnitude, matrix.GetColumn(2).magnitude);
    }

    public static float calcDeterminant(Matrix4x4 matOrig)
    {
        return Matrix4x4.Determinant(matOrig);
    }

    /// <summary>
    /// Returns angles in radians. When m22 and m12 are both near zero, atan2 is undefined, so x is
    /// pinned to 0.
    /// </summary>
    public static Vector3 rotationMatrixToEulerAngles(Matrix4x4 mat)
    {
        double x, y;
        if (Math.Abs(mat.m22) < 0.00001 && Math.Abs(mat.m12) < 0.00001)
        {
            x = 0;
        }
        else
        {
            x = Math.Atan2(-mat.m12, mat.m22);
        }
        // y and z are solved with the chosen x, whose sine and cosine rotate the entries back; for
        // the identity, x is 0, y is atan2(0, 1) = 0, and z is atan2(0, 1) = 0.
        y = Math.Atan2(mat.m02, -mat.m12 * Math.Sin(x) + mat.m22 * Math.Cos(x));

        return new Vector3((float)x, (float)y, (float)Math.Atan2(mat.m10 * Math.Cos(x) + mat.m20 * Math.Sin(x), mat.m11 * Math.Cos(x) + mat.m21 * Math.Sin(x)));
    }

    public static Matrix4x4 rotationVectorToRotationMatrix(Vector3 rotVecDeg)
    {
        // perform rotation of x, then y, then z
        Matrix4x4 rotMat = new Matrix4x4();
        // Zero translation and unit scale make this a pure rotation from Euler degrees.
        rotMat.SetTRS(Vector3.zero, Quaternion.Euler(rotVecDeg), Vector3.one);

        return rotMat;
    }

    // it might be assumed that ONLY ONE vector is negative (due to formula for negative x*y*z => odd number of negatives)
    // i've noticed that it could be also 3 negative vectors (very infrequently) but probably better to handle all 8 cases of +/-
    // could possibly be reduced to 4 cases, but i'll leave it
    public static readonly float NORMAL_FLOAT_TOLERANCE = 0.001f;

    private static Matrix4x4 givenVectorsComputeMatrix(Vector3 scaleVec, Vector3 rotVecDeg)
    {
        Matrix4x4 scaleMat = Matrix4x4.identity;
        scaleMat.m00 = scaleVec.x;
        scaleMat.m11 = scaleVec.y;
        scaleMat.m22 = scaleVec.z;
        // Rotation times a diagonal scale makes each column a rotated axis times its scale, the
        // layout that ExtractPositiveScaleFromMatrix reads back; translation stays zero.
        return rotationVectorToRotationMatrix(rotVecDeg) * scaleMat;
    }

    public static void extractVectorsFromMatrixIncludingNegativeScale(Matrix4x4 matrix, out Vector3 translation, out Vector3 rotation, out Vector3 scale)
    {
        // code from: http://www.unifycommunity.com/wiki/index.php?title=MathUtils

        Matrix4x4 matOriginal = matrix;
        translation.x = matOriginal.m03;
        translation.y = matOriginal.m13;
        translation.z = matOriginal.m23;

        // Translation is cleared in a copy so the 3x3 part can be compared with guesses that have
        // zero translation.
        Matrix4x4 m = matOriginal;
        m.m03 = 0;
        m.m13 = 0;
        m.m23 = 0;

        // Taken before normalizing; only its sign is used later, to decide whether to search for a
        // mirrored solution.
        double determinant = calcDeterminant(m);

        Vector3 vector = ExtractPositiveScaleFromMatrix(m);
        Matrix4x4 mOrig = m;
        // Right-multiplying by this diagonal divides each column by its length; scale (2, 3, 4)
        // gives (0.5, 0.333, 0.25). A column shorter than 0.00001 keeps factor 1 to avoid dividing
        // by zero.
        Matrix4x4 fake = Matrix4x4.identity;

        // x y z >= 0 so taking out represents -1 0 or 1
        if (Math.Abs(vector.x) > 0.00001f)
        {
            fake.m00 = 1 / vector.x;
        }
        else
        {
            fake.m00 = 1; // taking out x worked so now the matrix does not have that much data
        }
        if (Math.Abs(vector.y) > 0.00001f)
        {
            fake.m11 = 1 / vector.y;
        }
        else
        {
            fake.m11 = 1; // taking out x worked so now the matrix does not have that much data
        }
        if (Math.Abs(vector.z) > 0.00001f)
        {
            fake.m22 = 1 / vector.z;
        }
        else
        {
            fake.m22 = 1;
        }
        mOrig = mOrig * fake;

        // Only columns 1 and 2 feed the rotation, so a mirrored column 0 is invisible in this
        // Euler guess.
        Vector3 eulerAngle = ExtractRotationFromMatrix(ref mOrig).eulerAngles;
        Matrix4x4 matGuess = givenVectorsComputeMatrix(vector, eulerAngle);

        reconstructMatrixUsingDeterminant(m, matGuess, determinant, vector, eulerAngle, out scale, out rotation);
    }

    static bool epsilonEquals(Matrix4x4 mat1, Matrix4x4 mat2, float epsilon)
    {
        // True only when all 16 entries differ by strictly less than epsilon.
        if ((Math.Abs(mat1.m00 - mat2.m00) < epsilon) &&
            (Math.Abs(mat1.m01 - mat2.m01) < epsilon) &&
            (Math.Abs(mat1.m02 - mat2.m02) < epsilon) &&
            (Math.Abs(mat1.m03 - mat2.m03) < epsilon) &&
            (Math.Abs(mat1.m10 - mat2.m10) < epsilon) &&
            (Math.Abs(mat1.m11 - mat2.m11) < epsilon) &&
            (Math.Abs(mat1.m12 - mat2.m12) < epsilon) &&
            (Math.Abs(mat1.m13 - mat2.m13) < epsilon) &&
            (Math.Abs(mat1.m20 - mat2.m20) < epsilon) &&
            (Math.Abs(mat1.m21 - mat2.m21) < epsilon) &&
            (Math.Abs(mat1.m22 - mat2.m22) < epsilon) &&
            (Math.Abs(mat1.m23 - mat2.m23) < epsilon) &&
            (Math.Abs(mat1.m30 - mat2.m30) < epsilon) &&
            (Math.Abs(mat1.m31 - mat2.m31) < epsilon) &&
            (Math.Abs(mat1.m32 - mat2.m32) < epsilon) &&
            (Math.Abs(mat1.m33 - mat2.m33) < epsilon))
        {
            return true;
        }
        return false;
    }

    private static Matrix4x4 reconstructMatrixUsingDeterminant(Matrix4x4 matOriginal, Matrix4x4 matGuess, double determinant, Vector3 scaleVectorGuess, Vector3 rotVectorGuessDegrees, out Vector3 scaleResult, out Vector3 rotResult)
    {
        Matrix4x4 result = matGuess;
        rotResult.x = rotVectorGuessDegrees.x;
        rotResult.y = rotVectorGuessDegrees.y;
        rotResult.z = rotVectorGuessDegrees.z;

        scaleResult.x = scaleVectorGuess.x;
        scaleResult.y = scaleVectorGuess.y;
        scaleResult.z = scaleVectorGuess.z;
        // The search runs only when the guess fails to match and the determinant is negative;
        // otherwise the guess is returned as is. Example: for diag(-1, 1, 1) the guess is the
        // identity with determinant -1, and flipping x on the first try matches, giving scale (-1,
        // 1, 1) and angles 0.
        if (!epsilonEquals(matGuess, matOriginal, 0.001f) && determinant < 0f)
        {
            bool foundAnswer = false;
            Vector3 guessScaleVec = new Vector3();
            // first test with NO rotation, shifting one scale vector to make a determinant
            for (int i = 0; i < 3; ++i)
            {
                // Each try starts from the unflipped guess, so exactly one component is negated.
                guessScaleVec.x = scaleVectorGuess.x;
                guessScaleVec.y = scaleVectorGuess.y;
                guessScaleVec.z = scaleVectorGuess.z;
                switch (i)
                {
                    case 0: //x
                        guessScaleVec.x *= -1;
                        break;
                    case 1: //y
                        guessScaleVec.y *= -1;
                        break;
                    case 2: // z
                        guessScaleVec.z *= -1;
                        break;
                }
                Matrix4x4 newGuess = givenVectorsComputeMatrix(guessScaleVec, rotVectorGuessDegrees);
                if (epsilonEquals(newGuess, matOriginal, 0.001f))
                {
                    foundAnswer = true;
                    result = newGuess;
                    scaleResult.x = guessScaleVec.x;
                    scaleResult.y = guessScaleVec.y;
                    scaleResult.z = guessScaleVec.z;

                    break;
                }
            }
            // if unsuccessful, test with combinatorial cases...
            // - shift one scale vector
            // - negate one rot vector
            if (!foundAnswer)
            {
                // test for each shifted scale vector
                for (int i = 0; i < 4 && !foundAnswer; ++i)
                {
                    // This stage crosses 4 scale choices (none, x, y or z negated) with 3 single
                    // negated angles, 12 rebuilds in all, and stops at the first match.
                    guessScaleVec.x = scaleVectorGuess.x;
                    guessScaleVec.y = scaleVectorGuess.y;
                    guessScaleVec.z = scaleVectorGuess.z;
                    switch (i)
                    {
                        case 1: //x
                            guessScaleVec.x *= -1;
                            break;
                        case 2: //y
                            guessScaleVec.y *= -1;
                            break;
                        case 3: // z
                            guessScaleVec.z *= -1;
                            break;
                        case 0:
                            break; // no change cases handled earlier
                    }

                    // test for each negated rotation vector
                    for (int j = 0; j < 3 && !foundAnswer; ++j)
                    {
                        Vector3 guessRotVec = new Vector3();
                        guessRotVec.x = rotVectorGuessDegrees.x;
                        guessRotVec.y = rotVectorGuessDegrees.y;
                        guessRotVec.z = rotVectorGuessDegrees.z;
                        switch (j)
                        {
                            case 0: //x
                                guessRotVec.x *= -1;
                                break;
                            case 1: //y
                                guessRotVec.y *= -1;
                                break;
                            case 2: // z
                                guessRotVec.z *= -1;
                                break;
                        }
                        Matrix4x4 newGuess = givenVectorsComputeMatrix(guessScaleVec, guessRotVec);
                        if (epsilonEquals(newGuess, matOriginal, 0.001f))
                        {
                            foundAnswer = true;
                            result = newGuess;
                            rotResult.x = guessRotVec.x;
                            rotResult.y = guessRotVec.y;
                            rotResult.z = guessRotVec.z;

                            scaleResult.x = guessScaleVec.x;
                            scaleResult.y = guessScaleVec.y;
                            scaleResult.z = guessScaleVec.z;

                            break;
                        }
                    }
                }
            }
            // worst case failure: the guesses didn't work with our approach
            // for now, just take the original, scaled up versions...
            if (!foundAnswer)
            {
                foundAnswer = true;
                // With no match, scale falls back to lossyScale and the rotation keeps the
                // unflipped Euler guess.
                guessScaleVec = matOriginal.lossyScale;
                result = matOriginal;
                scaleResult.x = guessScaleVec.x;
                scaleResult.y = guessScaleVec.y;
                scaleResult.z = guessScaleVec.z;
            }
        }
        return result;
    }

    /// <summary>
    /// Given two lines defined by a point each one plus a direction,
    /// calculates the points (one in each) that are closest to each other.
    /// </summary>
    /// <param name="closestPointLine1"></param>
    /// <param name="closestPointLine2"></param>
    /// <param name="linePoint1"></param>
    /// <param name="lineVec1"></param>
    /// <param name="linePoint2"></param>
    /// <param name="lineVec2"></param>
    /// <returns>
    /// true if line segments intersect false if line segments
    /// do not intersect
    /// </returns>
    public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {
        closestPointLine1 = Vector3.zero;
        closestPointLine2 = Vector3.zero;

        float a = Vector3.Dot(lineVec1, lineVec1);
        float b = Vector3.Dot(lineVec1, lineVec2);
        float e = Vector3.Dot(lineVec2, lineVec2);

        // d is zero when the directions are parallel or one is zero, and then there is no single
        // pair of closest points.
        float d = a * e - b * b;

        //lines are not parallel
        if (d != 0.0f)
        {
            Vector3 r = linePoint1 - linePoint2;
            float c = Vector3.Dot(lineVec1, r);
            float f = Vector3.Dot(lineVec2, r);

            float s = (b * f - c * e) / d;
            float t = (a * f - c * b) / d;

            closestPointLine1 = linePoint1 + lineVec1 * s;
            closestPointLine2 = linePoint2 + lineVec2 * t;

            // True whenever d is nonzero, even if the two points differ. Nearly parallel lines
            // pass this exact test with very large s and t.
            return true;
        }
        else
        {
            return false;
        }
    }

    ///<summary>Given  point, vector, and scalar: returns point + scalar*vector</summary>
    public static Vector3 offsetPointAlongVector(Vector3 p, Vector3 vector, float scalar)
    {
        return p + vector * scalar;
    }

    /// <summary>
    /// Defines if point is inside a polygon
    /// </summary>
    /// <param name="polygon">Polygon defined as array of vector3</param>
    /// <param name="p">The point to test</param>
    /// <returns></returns>
    public static bool isPointInsidePolygon(Vector3[] polygon, Vector3 p)
    {
        if (polygon == null || polygon.Length < 3)
        {
            return false;
        }

        // The first three vertices set the normal and must not be collinear; p is used as given
        // and is not projected onto this plane.
        Plane polygonBackingPlane = new Plane(polygon[0], polygon[1], polygon[2]);
        Vector3 normal = polygonBackingPlane.normal;
        // centerEdge runs from p to the midpoint of edge 0. CPlane faces that midpoint, and DPlane
        // contains centerEdge and the normal, so DPlane cuts the polygon along the line through p
        // and the midpoint.
        Vector3 centerEdge = Vector3.Lerp(polygon[0], polygon[1], 0.5F) - p;
        Plane CPlane = new Plane(centerEdge, p);
        Vector3 tempVector = Vector3.Cross(centerEdge, normal);
        Plane DPlane = new Plane(tempVector, p);
        int intIsOnPositiveSide = 0;
        int intIsOnNegativeSide = 0;
        for (int i = 0; i < polygon.Length; i++)
        {
            Vector3 vertexToCompare1 = polygon[i];

            // The modulo closes the loop with the edge from the last vertex back to vertex 0.
            Vector3 vertexToCompare2 = polygon[(i + 1) % polygon.Length];

            Vector3 edgeVector = vertexToCompare2 - vertexToCompare1;

            float distanceOfP1 = DPlane.GetDistanceToPoint(vertexToCompare1);

            float distanceOfP2 = DPlane.GetDistanceToPoint(vertexToCompare2);

            // Snapping near-zero distances makes vertices on the cut line classify consistently.
            if (Math.Abs(distanceOfP1) < NORMAL_FLOAT_TOLERANCE)
                distanceOfP1 = 0f;
            if (Math.Abs(distanceOfP2) < NORMAL_FLOAT_TOLERANCE)
                distanceOfP2 = 0f;

            // An edge crosses when its first end is on or behind the line and its second strictly
            // past it, or the reverse. A vertex on the line is counted only by the edge starting
            // there: distances 0 and 5 count, but 5 and 0 are skipped.
            if (!(((distanceOfP1 <= 0) && (distanceOfP2 > 0))
                || ((distanceOfP1 >= 0) && (distanceOfP2 < 0))))
            {
                // An edge lying along the cut line counts once on the CPlane side where both of
                // its ends lie; if its ends straddle or touch CPlane, p is on that edge.
                if (distanceOfP1 == 0 && distanceOfP2 == 0)
                {
                    distanceOfP1 = CPlane.GetDistanceToPoint(vertexToCompare1);
                    distanceOfP2 = CPlane.GetDistanceToPoint(vertexToCompare2);

                    if ((distanceOfP1 > 0) && (distanceOfP2 > 0))
                    {
                        intIsOnPositiveSide = intIsOnPositiveSide + 1;
                    }
                    else if ((distanceOfP1 < 0) && (distanceOfP2 < 0))
                    {
                        intIsOnNegativeSide = intIsOnNegativeSide + 1;
                    }
                    else
                    {
                        //Point on the Edge.
                        return true;
                    }
                }
                continue;
            }

            // Distances -1 and 3 give 0.25, so the crossing lies a quarter of the way from the
            // first vertex.
            float distanceOfIntersectionOfLineWithPlane = (Math.Abs(distanceOfP1) / (Math.Abs(distanceOfP1) + Math.Abs(distanceOfP2)));

            Vector3 vectorIntersectionPoint = offsetPointAlongVector(vertexToCompare1, edgeVector, (distanceOfIntersectionOfLineWithPlane));

            float lineCToPointDistance = CPlane.GetDistanceToPoint(vectorIntersectionPoint);

            if (lineCToPointDistance > 0.0)
            {
                intIsOnPositiveSide = intIsOnPositiveSide + 1;
            }
            else
            {
                intIsOnNegativeSide = intIsOnNegativeSide + 1;
            }
        }
        // Inside only when the cut line is crossed an odd number of times on each side of p.
        return ((((intIsOnPositiveSide % 2) == 1) && ((intIsOnNegativeSide % 2) == 1)));
    }
}
