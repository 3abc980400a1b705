/*
 * Builds a 90 × 360 lookup indexed by whole-degree depression angle and horizontal angle by
 * projecting each ray onto rectangles on a floor plan. Convert first validates the areas with
 * CheckError. For each beam area with StateHeight above zero, it finds where a ray at that
 * depression and rotated horizontal angle has dropped StateHeight and tests that point against the
 * area's rectangle. It merges all areas' per-cell codes with bitwise OR, and SetAngleState turns
 * the merged value into the cell state. SetCameraArea then repeats the projection for camera areas
 * and ORs a channel code into the top four bits of each cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DigitalMicrophoneManager.Domains;

public static class CartesianToPolar {
    /// <summary>
    /// CreateAngleState reads StateTypeExclusion and StateTypeDynamic as 0/1 flags and
    /// StateTypeSeparate as 0 to 5, and CheckError rejects values above 5. X1 &lt; X2 and Y1 &lt;
    /// Y2 bound the rectangle, and only areas with StateHeight above zero are projected.
    /// </summary>
    public struct BeamArea {
        public int StateTypeDynamic;
        public int StateTypeSeparate;
        public int StateTypeExclusion;
        public int IsAllowOverlapArea;
        public double StateHeight;
        public double X1;
        public double X2;
        public double Y1;
        public double Y2;
    }

    /// <summary>
    /// CameraChannel 1 to 15 selects the code written into the top four bits, and 0 means no
    /// camera. CheckError rejects channels above 15.
    /// </summary>
    public struct CameraArea {
        public int CameraChannel;
        public double StateHeight;
        public double X1;
        public double X2;
        public double Y1;
        public double Y2;
    }

    public const int StateMax = 48;
    public const int CameraMax = 15;

    /// <summary>
    /// Row-major storage with one row per depression degree, so cell (i, j) lives at 360 * i + j;
    /// for example (1, 5) is element 365. The indexer does not bound j on its own, so callers keep
    /// j within 0..359.
    /// </summary>
    public class AngleStateBuffer {
        public const int DepressionSize = 90;
        public const int HorizontalAngleSize = 360;

        public ushort[] Buffer = new ushort[DepressionSize * HorizontalAngleSize];

        public ushort this[int i, int j] {
            get => Buffer[HorizontalAngleSize * i + j];
            set => Buffer[HorizontalAngleSize * i + j] = value;
        }
    }

    const double ToRad = Math.PI / 180.0;
    /// <summary>
    /// Added to the depression angle before tan so that row 0 divides by a tiny positive tangent
    /// instead of zero. The resulting distance is about 5.7e8 times the height, far beyond ordinary
    /// rectangle bounds.
    /// </summary>
    const double Eps = 0.0000001;

    public static void Convert(
        IList<BeamArea> beamAreaList,
        IList<CameraArea> cameraAreaList,
        int rotationAngle,
        int ExclusionAngle,
        ref AngleStateBuffer outAngleState) {
        // Validation throws ApplicationException before any output cell is touched.
        CheckError(beamAreaList, cameraAreaList);
 
        // Every cell starts at 32. Cells whose merged code SetAngleState does not recognise keep
        // this value.
        for (int height = 0; height < 90; height++) {
            for (int angle = 0; angle < 360; angle++) {
                outAngleState[height, angle] = 32;
            }
        }

        // Dynamic areas are forced to allow overlap. BeamArea is a struct, so the copy is changed
        // and assigned back, and this also changes the caller's list.
        for (int k = 0; k < beamAreaList.Count; k++) {
            if ((beamAreaList[k].StateTypeDynamic == 1) && (beamAreaList[k].IsAllowOverlapArea == 0)) {
                var tempArea = beamAreaList[k];
                tempArea.IsAllowOverlapArea = 1;
                beamAreaList[k] = tempArea;
            }
        }

        // idx maps each projected slot k back to its position in beamAreaList. Areas with
        // StateHeight of zero or less are skipped and contribute nothing.
        var idx = new List<int>();
        var reverse_plotHeightLst = new List<double>();
        for (int i = 0; i < beamAreaList.Count; i++) {
            if (beamAreaList[i].StateHeight > 0) {
                reverse_plotHeightLst.Add(beamAreaList[i].StateHeight);
                idx.Add(i);
            }
        }

        int roop_cnt = idx.Count;

        reverse_plotHeightLst.Sort();
        var plotHeightLst = reverse_plotHeightLst.Distinct().ToList();

        // minHeight[h] counts the distinct heights whose horizontal distance at depression h
        // exceeds 5.0. For example, heights 3 and 10 at h = 45 give distances 3 and 10, so the
        // count is 1 of 2 and the row is projected. A row where every distinct height exceeds 5.0
        // is left uncovered for all areas.
        var minHeight = new int[90];
        for (int height = 0; height < 90; height++) {
            for (int k = 0; k < plotHeightLst.Count; k++) {
                if ((plotHeightLst[k] / Math.Tan((height + Eps) * ToRad)) > 5.0) {
                    minHeight[height]++;
                }
            }
        }

        // One 90 × 360 plane per projected area, prefilled with 999, which CheckAngleState reads
        // as not covered.
        var tmp_area = new ushort[roop_cnt, 90, 360];
        for (int k = 0; k < roop_cnt; k++) {
            for (int height = 0; height < 90; height++) {
                for (int angle = 0; angle < 360; angle++) {
                    tmp_area[k, height, angle] = 999;
                }
            }
        }

        for (int k = 0; k < roop_cnt; k++) {
            int l = idx[k];
            for (int height = 0; height < 90; height++) {
                // Horizontal distance at which a ray dropping h degrees has descended StateHeight;
                // for example, height 2000 at h = 45 gives 2000.
                double plot_height = beamAreaList[l].StateHeight / Math.Tan((height + Eps) * ToRad);
                for (int angle = 0; angle < 360; angle++) {
                    if (minHeight[height] == plotHeightLst.Count) {
                        tmp_area[k, height, angle] = 999;
                        continue;
                    }

                    // The horizontal angle is shifted by 270 and by rotationAngle before the
                    // polar-to-Cartesian step. With rotationAngle 0, angle 0 gives θ = 270 and the
                    // point (0, -r), and angle 90 gives θ = 360 and the point (r, 0).
                    double pFloat_x = plot_height * Math.Cos((angle + 270 - rotationAngle) * ToRad);
                    double pFloat_y = plot_height * Math.Sin((angle + 270 - rotationAngle) * ToRad);
                    // The comparisons are strict, so a point exactly on an edge is outside the
                    // area.
                    if ((beamAreaList[l].X1 < pFloat_x)
                        && (pFloat_x < beamAreaList[l].X2)
                        && (beamAreaList[l].Y1 < pFloat_y)
                        && (pFloat_y < beamAreaList[l].Y2)) {
                        tmp_area[k, height, angle] = CreateAngleState(beamAreaList[l], tmp_area[k, height, angle]);
                    }
                }
            }
        }

        // Rows below ExclusionAngle keep state 0, which SetAngleState maps to 32. Codes from
        // different areas are combined with bitwise OR, not addition; for example, a code 1 and a
        // code 10 give 11, which maps to 0.
        for (int height = 0; height < 90; height++) {
            for (int angle = 0; angle < 360; angle++) {
                ushort state = 0;
                if (height >= ExclusionAngle) {
                    for (int i = 0; i < roop_cnt; i++) {
                        int l = idx[i];
                        state |= CheckAngleState(tmp_area[i, height, angle], beamAreaList[l].IsAllowOverlapArea);
                    }
                }
                // A merged value that contains an exclusion cell's 9999 is at least 9999, above
                // every case, so the default keeps the cell's current 32.
                outAngleState[height, angle] = SetAngleState(state, outAngleState[height, angle]);
            }
        }

        // Runs last because it ORs camera bits into the beam states just written.
        SetCameraArea(cameraAreaList, rotationAngle, outAngleState);
    }

    /// <summary>
    /// The checks run in order and a later match overwrites an earlier one, so an exclusion area
    /// with StateTypeDynamic 0 and StateTypeSeparate 2 ends as 1. When nothing matches, such as a
    /// dynamic area with a nonzero StateTypeSeparate, the input is returned. At the call site that
    /// input is 999, so the cell stays uncovered.
    /// </summary>
    static ushort CreateAngleState(BeamArea beamArea, ushort angleState) {
        uint state = angleState;
        if (beamArea.StateTypeExclusion == 1) {
            state = 32; // NONE
        }
        if ((beamArea.StateTypeDynamic == 1) && (beamArea.StateTypeSeparate == 0)) {
            state = 31; //MIC
        }
        if ((beamArea.StateTypeDynamic == 0) && (beamArea.StateTypeSeparate == 1)) {
            state = 0; //COIL
        }
        if ((beamArea.StateTypeDynamic == 0) && (beamArea.StateTypeSeparate == 2)) {
            state = 1; //RPEAT_1
        }
        if ((beamArea.StateTypeDynamic == 0) && (beamArea.StateTypeSeparate == 3)) {
            state = 2; //RPEAT_2
        }
        if ((beamArea.StateTypeDynamic == 0) && (beamArea.StateTypeSeparate == 4)) {
            state = 3; //RPEAT_3
        }
        if ((beamArea.StateTypeDynamic == 0) && (beamArea.StateTypeSeparate == 5)) {
            state = 4; //RPEAT_4
        }

        return (ushort)state;
    }

    /// <summary>
    /// Turns one area's cell value into a merge code: 999 gives 0, 32 gives 9999, 31 gives 1, and
    /// 0..4 give 10..50, or 60..100 when the area allows overlap. Any other pair, such as an
    /// IsAllowOverlapArea of 2 with a cell value of 0..4, throws InvalidOperationException.
    /// </summary>
    static ushort CheckAngleState(ushort angleState, int allowOverlapArea) {
        if (angleState == 999) { return 0; }
        if (angleState == 32) { return 9999; }
        if ((angleState == 31)) { return 1; }
        if (angleState == 0 && allowOverlapArea == 0) { return 10; }
        if (angleState == 1 && allowOverlapArea == 0) { return 20; }
        if (angleState == 2 && allowOverlapArea == 0) { return 30; }
        if (angleState == 3 && allowOverlapArea == 0) { return 40; }
        if (angleState == 4 && allowOverlapArea == 0) { return 50; }

        if (angleState == 0 && allowOverlapArea == 1) { return 60; }
        if (angleState == 1 && allowOverlapArea == 1) { return 70; }
        if (angleState == 2 && allowOverlapArea == 1) { return 80; }
        if (angleState == 3 && allowOverlapArea == 1) { return 90; }
        if (angleState == 4 && allowOverlapArea == 1) { return 100; }

        throw new InvalidOperationException("Error on CheckAngleState");
    }

    /// <summary>
    /// Looks up the OR-merged code, and unknown combinations fall to the default and keep
    /// angleState. Codes 10..50 and 60..100 both map to 0..4. Codes 11..51 map to 0..4 and 61..101
    /// map to 16..20.
    /// </summary>
    static ushort SetAngleState(ushort areaInfo, ushort angleState) {
        uint state1;
        switch (areaInfo) {
            case 0: state1 = 32; break; // NONE
            case 1: state1 = 31; break; // MIC

            case 11: state1 = 0; break; // COIL
            case 21: state1 = 1; break; // RPEAT_1
            case 31: state1 = 2; break; // RPEAT_2
            case 41: state1 = 3; break; // RPEAT_3
            case 51: state1 = 4; break; // RPEAT_4

            case 61: state1 = 16; break; // NONE
            case 71: state1 = 17; break; // MIC_1
            case 81: state1 = 18; break; // MIC_2
            case 91: state1 = 19; break; // MIC_3
            case 101: state1 = 20; break; // MIC_4

            case 10: state1 = 0; break; // COIL
            case 20: state1 = 1; break; // RPEAT_1
            case 30: state1 = 2; break; // RPEAT_2
            case 40: state1 = 3; break; // RPEAT_3
            case 50: state1 = 4; break; // RPEAT_4

            case 60: state1 = 0; break; // COIL_1
            case 70: state1 = 1; break; // RPEAT_1_1
            case 80: state1 = 2; break; // RPEAT_2_1
            case 90: state1 = 3; break; // RPEAT_3_1
            case 100: state1 = 4; break; // RPEAT_4_1

            default: state1 = angleState; break;
        }

        return (ushort)state1;
    }

    /// <summary>
    /// Uses the same projection as Convert but with no minHeight or ExclusionAngle test. Each
    /// per-camera cell is 0xF000 unless its point lies inside that camera's rectangle.
    /// </summary>
    static void SetCameraArea(
        IList<CameraArea> cameraAreaList,
        int rotationAngle,
        AngleStateBuffer angleStateBuffer) {
        var idx = new List<int>();
        for (int k = 0; k < cameraAreaList.Count; k++) {
            if (cameraAreaList[k].StateHeight > 0) {
                idx.Add(k);
            }
        }

        int roop_cnt = idx.Count;

        var tmp_area = new ushort[roop_cnt, 90, 360];
        for (int k = 0; k < roop_cnt; k++) {
            for (int height = 0; height < 90; height++) {
                for (int angle = 0; angle < 360; angle++) {
                    tmp_area[k, height, angle] = 0xf000;
                }
            }
        }

        for (int k = 0; k < roop_cnt; k++) {
            int l = idx[k];
            for (int height = 0; height < 90; height++) {
                double plot_height = cameraAreaList[l].StateHeight / Math.Tan((height + Eps) * ToRad);
                for (int angle = 0; angle < 360; angle++) {
                    double pFloat_x = plot_height * Math.Cos((angle + 270 - rotationAngle) * ToRad);
                    double pFloat_y = plot_height * Math.Sin((angle + 270 - rotationAngle) * ToRad);
                    if ((cameraAreaList[l].X1 < pFloat_x)
                        && (pFloat_x < cameraAreaList[l].X2)
                        && (cameraAreaList[l].Y1 < pFloat_y)
                        && (pFloat_y < cameraAreaList[l].Y2)) {
                        tmp_area[k, height, angle] = CreateCameraAngleState(cameraAreaList[l], tmp_area[k, height, angle]);
                    } else {
                        tmp_area[k, height, angle] = 0xF000;
                    }
                }
            }
        }

        // When several cameras cover a cell, the last one in list order with a nonzero channel
        // wins.
        for (int height = 0; height < 90; height++) {
            for (int angle = 0; angle < 360; angle++) {
                ushort state = 0;
                for (int i = 0; i < roop_cnt; i++) {
                    _ = idx[i];
                    ushort cameraState = CheckCameraAngleState(tmp_area[i, height, angle]);
                    if (cameraState != 0) {
                        state = cameraState;
                    }
                }
                // For example, beam state 31 with channel 3 becomes 0x2000 | 31 = 0x201F. Beam
                // states are at most 32 and never reach bit 12, so the two fields do not overlap.
                angleStateBuffer[height, angle] = SetCameraAngleState(state, angleStateBuffer[height, angle]);
            }
        }
    }

    /// <summary>
    /// Channel n in 1..15 becomes (n − 1) &lt;&lt; 12, and channel 0 becomes 0xF000. Negative
    /// channels pass CheckError, hit the default and return the input 0xF000.
    /// </summary>
    static ushort CreateCameraAngleState(CameraArea area, ushort angleState) {
        uint state;
        switch (area.CameraChannel) {
            case 0: state = 0xf000; break; // None
            case 1: state = 0; break;
            case 2: state = 0x1000; break;
            case 3: state = 0x2000; break;
            case 4: state = 0x3000; break;
            case 5: state = 0x4000; break;

            case 6: state = 0x5000; break;
            case 7: state = 0x6000; break;
            case 8: state = 0x7000; break;
            case 9: state = 0x8000; break;
            case 10: state = 0x9000; break;

            case 11: state = 0xa000; break;
            case 12: state = 0xb000; break;
            case 13: state = 0xc000; break;
            case 14: state = 0xd000; break;
            case 15: state = 0xe000; break;

            default: state = angleState; break;
        }
        return (ushort)state;
    }

    /// <summary>
    /// Inverse of CreateCameraAngleState, returning the channel number with 0xF000 as 0. Any value
    /// that function cannot produce throws IndexOutOfRangeException.
    /// </summary>
    static ushort CheckCameraAngleState(ushort angleState) {
        uint state;
        switch (angleState) {
            case 0xf000: state = 0; break;
            case 0: state = 1; break; //CH1
            case 0x1000: state = 2; break;
            case 0x2000: state = 3; break;
            case 0x3000: state = 4; break;
            case 0x4000: state = 5; break;

            case 0x5000: state = 6; break;
            case 0x6000: state = 7; break;
            case 0x7000: state = 8; break;
            case 0x8000: state = 9; break;
            case 0x9000: state = 10; break;

            case 0xa000: state = 11; break;
            case 0xb000: state = 12; break;
            case 0xc000: state = 13; break;
            case 0xd000: state = 14; break;
            case 0xe000: state = CameraMax; break;

            default: throw new IndexOutOfRangeException(); 
        }
        return (ushort)state;
    }

    static ushort SetCameraAngleState(ushort areaInfo, ushort angleState) {
        uint state2 = (uint)(areaInfo switch {
            0 => 0xf000, // None
            1 => 0,
            2 => 0x1000,
            3 => 0x2000,
            4 => 0x3000,
            5 => 0x4000,

            6 => 0x5000,
            7 => 0x6000,
            8 => 0x7000,
            9 => 0x8000,
            10 => 0x9000,

            11 => 0xa000,
            12 => 0xb000,
            13 => 0xc000,
            14 => 0xd000,
            15 => 0xe000,

            _ => 0,
        });

        // The camera code is ORed into the existing beam state rather than replacing it.
        angleState |= (ushort)state2;
        return angleState;
    }

    /// <summary>
    /// Equal X1 and X2, or equal Y1 and Y2, pass. Each beam area counts toward one category only,
    /// checked in the order dynamic, then StateTypeSeparate above 0, then exclusion. Each category
    /// may hold at most 16 areas, and the messages carry the list index.
    /// </summary>
    static void CheckError(IList<BeamArea> beamAreaList, IList<CameraArea> cameraAreaList) {
        for (int i = 0; i < cameraAreaList.Count; i++) {
            if (cameraAreaList[i].CameraChannel > CameraMax) {
                throw new ApplicationException($"Camera_area[{i}] : Please set stateType_Cn < {CameraMax + 1}.");
            }
            if (cameraAreaList[i].X1 > cameraAreaList[i].X2) {
                throw new ApplicationException($"Camera_area[{i}] : Please set x1 < x2.");
            }
            if (cameraAreaList[i].Y1 > cameraAreaList[i].Y2) {
                throw new ApplicationException($"Camera_area[{i}] : Please set y1 < y2.");
            }
        }

        int dynamicCnt = 0;
        int paritialCnt = 0;
        int exclusionCnt = 0;
        for (int i = 0; i < beamAreaList.Count; i++) {
            if (beamAreaList[i].StateTypeSeparate > 5) {
                throw new ApplicationException($"State_area[{i}] : Please set stateType_Cn < 6.");
            }
            if (beamAreaList[i].X1 > beamAreaList[i].X2) {
                throw new ApplicationException($"State_area[{i}] : Please set x1 < x2.");
            }
            if (beamAreaList[i].Y1 > beamAreaList[i].Y2) {
                throw new ApplicationException($"State_area[{i}] : Please set y1 < y2.");
            }
            if (beamAreaList[i].StateTypeDynamic == 1) {
                dynamicCnt++;
            } else if (beamAreaList[i].StateTypeSeparate > 0) {
                paritialCnt++;
            } else if (beamAreaList[i].StateTypeExclusion == 1) {
                exclusionCnt++;
            }
        }

        if (dynamicCnt > 16) {
            throw new ApplicationException("Please set stateType_DY area num <= 16.");
        }
        if (paritialCnt > 16) {
            throw new ApplicationException("Please set stateType_Sn area num <= 16.");
        }
        if (exclusionCnt > 16) {
            throw new ApplicationException("Please set stateType_EX area num <= 16.");
        }
    }
}
