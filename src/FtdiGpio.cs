/*
 * Reads and writes the GPIO pin levels of an FTDI device through JtagWrapper, choosing the
 * low-speed or high-speed calls by the device type held in the stored FtdiDeviceInfo. The two
 * ReadModifyWrite methods change one pin at a time. Each reads both pin banks with the matching
 * Get method, copies every level into output structures that mark each pin as output, alters the
 * chosen pin, and writes both banks back with the matching Set method. If the chosen pin already
 * has the wanted level, they return without writing. Each Get and Set method throws when the
 * device type belongs to the other speed family or is not listed.
 */
using System;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    public class FtdiGpio
    {
        /// <summary>
        /// Shared by every method below: its DeviceType picks the JtagWrapper call or the
        /// exception, and its FtHandle is passed to that call as given.
        /// </summary>
        public FtdiDeviceInfo FtdiDeviceInfo { get; set; }

        /// <summary>
        /// Rejects a missing info object or a zero handle up front, so a newly built instance
        /// starts with a non-zero handle for the device calls.
        /// </summary>
        public FtdiGpio(FtdiDeviceInfo ftdiDeviceInfo)
        {
            // The || short-circuits, so FtHandle is read only after the info object is known not
            // to be null.
            if ((ftdiDeviceInfo == null) || (ftdiDeviceInfo.FtHandle == IntPtr.Zero))
            {
                throw new Exception("'FtdiDeviceInfo' cannot be null or " +
                                    "'ftdiDeviceInfo.FtHandle' cannot be Zero");
            }

            FtdiDeviceInfo = ftdiDeviceInfo;
        }

        /// <summary>
        /// Sets one pin of a low-speed device to finalState. isLow chooses the low or high bank,
        /// four pins each, and gpioBitIndex 0 to 3 chooses the pin, with index n mapped to field
        /// bPin(n+1), so index 2 on the high bank changes bPin3. It works only for
        /// LOW_SPEED_DEVICE, since GetLowSpeedDeviceGPIOs throws for the other listed types before
        /// anything is written.
        /// </summary>
        public void ReadModifyWriteLoSpeedDeviceGPIObit(bool isLow, UInt32 gpioBitIndex, bool finalState)
        {
            // gpioBitIndex is unsigned, so only the upper bound needs checking; here both banks
            // allow 0 to 3, and an index of 4 throws before any device call is made.
            if (isLow)
            {
                if (gpioBitIndex > 3)
                {
                    throw new Exception("Low bit must be >=0 && <4");
                }
            }
            else
            {
                if (gpioBitIndex > 3)
                {
                    throw new Exception("High bit must be >=0 && <4");
                }
            }

            // Both banks are read even though only one pin changes, because the Set call below
            // writes both banks and needs the current levels of every untouched pin.
            FTC_LOW_HIGH_PINS lowPinsInputData;
            FTC_LOW_HIGH_PINS highPinsInputData;
            // The read and the later write are separate calls, so the write sends back the levels
            // as they were at this read.
            GetLowSpeedDeviceGPIOs(out lowPinsInputData, out highPinsInputData);            

            // Every pin of both banks is sent as output with the level just read, so a write sets
            // the direction of all eight pins and not only the one being changed.
            FTC_INPUT_OUTPUT_PINS lowInputOutputPinsData;
            lowInputOutputPinsData.bPin1InputOutputState = true; // output
            lowInputOutputPinsData.bPin1LowHighState = lowPinsInputData.bPin1LowHighState;
            lowInputOutputPinsData.bPin2InputOutputState = true;
            lowInputOutputPinsData.bPin2LowHighState = lowPinsInputData.bPin2LowHighState;
            lowInputOutputPinsData.bPin3InputOutputState = true;
            lowInputOutputPinsData.bPin3LowHighState = lowPinsInputData.bPin3LowHighState;
            lowInputOutputPinsData.bPin4InputOutputState = true;
            lowInputOutputPinsData.bPin4LowHighState = lowPinsInputData.bPin4LowHighState;

            FTC_INPUT_OUTPUT_PINS highInputOutputPinsData;
            highInputOutputPinsData.bPin1InputOutputState = true; // output
            highInputOutputPinsData.bPin1LowHighState = highPinsInputData.bPin1LowHighState;
            highInputOutputPinsData.bPin2InputOutputState = true;
            highInputOutputPinsData.bPin2LowHighState = highPinsInputData.bPin2LowHighState;
            highInputOutputPinsData.bPin3InputOutputState = true;
            highInputOutputPinsData.bPin3LowHighState = highPinsInputData.bPin3LowHighState;
            highInputOutputPinsData.bPin4InputOutputState = true;
            highInputOutputPinsData.bPin4LowHighState = highPinsInputData.bPin4LowHighState;

            // Only the selected bank's copy is altered below; the other bank is written back with
            // its levels exactly as read.
            if (isLow)
            {
                // An index outside 0 to 3 cannot reach this switch because of the check at the
                // top, so no default case is needed to leave the structures unchanged.
                switch (gpioBitIndex)
                {
                    case 0:
                        // Since && binds tighter than ||, this is true exactly when the pin
                        // already equals finalState. With finalState true and bPin1 read as true
                        // it returns without a write; with finalState true and bPin1 read as false
                        // it falls through and sets bPin1 to true.
                        if ((false == finalState) && (lowPinsInputData.bPin1LowHighState == false) ||
                            (true == finalState) && (lowPinsInputData.bPin1LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        // Either branch leaves the level equal to finalState, the opposite of the
                        // level just read.
                        if (false == finalState)
                        {
                            lowInputOutputPinsData.bPin1LowHighState = false;
                        }
                        else
                        {
                            lowInputOutputPinsData.bPin1LowHighState = true;
                        }                 
                        // Breaking out, not returning, is what lets control reach the write below
                        // the switch.
                        break;

                    // Index 1 maps to bPin2, with the same skip-if-equal check and then the set.
                    case 1:
                        if ((false == finalState) && (lowPinsInputData.bPin2LowHighState == false) ||
                            (true == finalState) && (lowPinsInputData.bPin2LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            lowInputOutputPinsData.bPin2LowHighState = false;
                        }
                        else
                        {
                            lowInputOutputPinsData.bPin2LowHighState = true;
                        }                                       
                        break;

                    // Index 2 maps to bPin3.
                    case 2:
                        if ((false == finalState) && (lowPinsInputData.bPin3LowHighState == false) ||
                            (true == finalState) && (lowPinsInputData.bPin3LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            lowInputOutputPinsData.bPin3LowHighState = false;
                        }
                        else
                        {
                            lowInputOutputPinsData.bPin3LowHighState = true;
                        }                                         
                        break;

                    // Index 3 maps to bPin4, the last pin of a four-pin bank.
                    case 3:
                        if ((false == finalState) && (lowPinsInputData.bPin4LowHighState == false) ||
                            (true == finalState) && (lowPinsInputData.bPin4LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            lowInputOutputPinsData.bPin4LowHighState = false;
                        }
                        else
                        {
                            lowInputOutputPinsData.bPin4LowHighState = true;
                        }                        
                        break;
                }

                // Reached only when the chosen pin differs from finalState, since every matching
                // case returns first; one call writes both banks together.
                SetLowSpeedDeviceGPIOs(lowInputOutputPinsData, highInputOutputPinsData);
            }
            else
            {
                // High bank of the low-speed device, using the same four-pin mapping of index n to
                // bPin(n+1).
                switch (gpioBitIndex)
                {
                    case 0:
                        // Skips the write when bPin1 of the high bank already equals finalState.
                        if ((false == finalState) && (highPinsInputData.bPin1LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin1LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin1LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin1LowHighState = true;
                        }                      
                        // Falls through to the write after the switch, like the low-bank cases.
                        break;

                    case 1:
                        if ((false == finalState) && (highPinsInputData.bPin2LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin2LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin2LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin2LowHighState = true;
                        }                        
                        break;

                    case 2:
                        if ((false == finalState) && (highPinsInputData.bPin3LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin3LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin3LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin3LowHighState = true;
                        }                       
                        break;

                    // Index 3 maps to bPin4 of the high bank.
                    case 3:
                        if ((false == finalState) && (highPinsInputData.bPin4LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin4LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin4LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin4LowHighState = true;
                        }
                        break;
                }

                // Writes both banks, carrying the low bank's levels unchanged from the read.
                SetLowSpeedDeviceGPIOs(lowInputOutputPinsData, highInputOutputPinsData);
            }
        }
        /// <summary>
        /// High-speed counterpart of the method above. The low bank still has four pins (index 0 to
        /// 3), but the high bank has eight (index 0 to 7, mapped to bPin1 to bPin8) and uses the
        /// FTH structures. It works only for the FT2232H and FT4232H types, since
        /// GetHiSpeedDeviceGPIOs throws for any other type before a write.
        /// </summary>
        public void ReadModifyWriteHiSpeedDeviceGPIObit(bool isLow, UInt32 gpioBitIndex, bool finalState)
        {            
            if(isLow)
            {
                if (gpioBitIndex > 3)
                {
                    throw new Exception("Low bit must be >=0 && <4");
                }
            }
            else
            {
                // Example: isLow false with index 7 passes and changes bPin8, while index 8 throws
                // before any device call.
                if (gpioBitIndex > 7)
                {
                    throw new Exception("High bit must be >=0 && <8");
                }
            }
         
            FTC_LOW_HIGH_PINS lowPinsInputData;
            FTH_LOW_HIGH_PINS highPinsInputData;
            // Both banks are read so that the untouched pins keep their levels when both banks are
            // written back.
            GetHiSpeedDeviceGPIOs(out lowPinsInputData, out highPinsInputData);

            // The low bank is built exactly as in the low-speed method: four pins, all sent as
            // output with the levels just read.
            FTC_INPUT_OUTPUT_PINS lowInputOutputPinsData;
            lowInputOutputPinsData.bPin1InputOutputState = true; // output
            lowInputOutputPinsData.bPin1LowHighState = lowPinsInputData.bPin1LowHighState;
            lowInputOutputPinsData.bPin2InputOutputState = true;
            lowInputOutputPinsData.bPin2LowHighState = lowPinsInputData.bPin2LowHighState;
            lowInputOutputPinsData.bPin3InputOutputState = true;
            lowInputOutputPinsData.bPin3LowHighState = lowPinsInputData.bPin3LowHighState;
            lowInputOutputPinsData.bPin4InputOutputState = true;
            lowInputOutputPinsData.bPin4LowHighState = lowPinsInputData.bPin4LowHighState;

            // All eight high-bank pins are copied and sent as output, the same rule as for the
            // four-pin low bank.
            FTH_INPUT_OUTPUT_PINS highInputOutputPinsData;
            highInputOutputPinsData.bPin1InputOutputState = true; // output
            highInputOutputPinsData.bPin1LowHighState = highPinsInputData.bPin1LowHighState;
            highInputOutputPinsData.bPin2InputOutputState = true;
            highInputOutputPinsData.bPin2LowHighState = highPinsInputData.bPin2LowHighState;
            highInputOutputPinsData.bPin3InputOutputState = true;
            highInputOutputPinsData.bPin3LowHighState = highPinsInputData.bPin3LowHighState;
            highInputOutputPinsData.bPin4InputOutputState = true;
            highInputOutputPinsData.bPin4LowHighState = highPinsInputData.bPin4LowHighState;
            highInputOutputPinsData.bPin5InputOutputState = true;
            highInputOutputPinsData.bPin5LowHighState = highPinsInputData.bPin5LowHighState;
            highInputOutputPinsData.bPin6InputOutputState = true;
            highInputOutputPinsData.bPin6LowHighState = highPinsInputData.bPin6LowHighState;
            highInputOutputPinsData.bPin7InputOutputState = true;
            highInputOutputPinsData.bPin7LowHighState = highPinsInputData.bPin7LowHighState;
            highInputOutputPinsData.bPin8InputOutputState = true;
            highInputOutputPinsData.bPin8LowHighState = highPinsInputData.bPin8LowHighState;

            // Only the chosen bank's copy is altered; the other bank is written back as read.
            if (isLow)
            {
                switch (gpioBitIndex)
                {
                    // Index 0 of the low bank maps to bPin1; the method returns without writing if
                    // the pin already equals finalState.
                    case 0:
                        if ((false == finalState) && (lowPinsInputData.bPin1LowHighState == false) ||
                            (true == finalState) && (lowPinsInputData.bPin1LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            lowInputOutputPinsData.bPin1LowHighState = false;
                        }
                        else
                        {
                            lowInputOutputPinsData.bPin1LowHighState = true;
                        }                   
                        // Breaking leads to the single write after the switch.
                        break;

                    case 1:
                        if ((false == finalState) && (lowPinsInputData.bPin2LowHighState == false) ||
                            (true == finalState) && (lowPinsInputData.bPin2LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            lowInputOutputPinsData.bPin2LowHighState = false;
                        }
                        else
                        {
                            lowInputOutputPinsData.bPin2LowHighState = true;
                        }                        
                        break;

                    case 2:
                        if ((false == finalState) && (lowPinsInputData.bPin3LowHighState == false) ||
                            (true == finalState) && (lowPinsInputData.bPin3LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            lowInputOutputPinsData.bPin3LowHighState = false;
                        }
                        else
                        {
                            lowInputOutputPinsData.bPin3LowHighState = true;
                        }                         
                        break;

                    // Index 3 is the last low-bank pin on high-speed devices too.
                    case 3:
                        if ((false == finalState) && (lowPinsInputData.bPin4LowHighState == false) ||
                            (true == finalState) && (lowPinsInputData.bPin4LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            lowInputOutputPinsData.bPin4LowHighState = false;
                        }
                        else
                        {
                            lowInputOutputPinsData.bPin4LowHighState = true;
                        }                       
                        break;
                }

                // Reached only when the low-bank pin had to change; both banks are written in one
                // call.
                SetHiSpeedDeviceGPIOs(lowInputOutputPinsData, highInputOutputPinsData);
            }
            else
            {
                // The high-bank switch covers indexes 0 to 7, matching the range check above; for
                // example, index 5 reaches case 5 and changes bPin6.
                switch (gpioBitIndex)
                {
                    // Index 0 maps to bPin1 of the eight-pin high bank.
                    case 0:
                        if ((false == finalState) && (highPinsInputData.bPin1LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin1LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin1LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin1LowHighState = true;
                        }                       
                        break;

                    case 1:
                        if ((false == finalState) && (highPinsInputData.bPin2LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin2LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin2LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin2LowHighState = true;
                        }                                                
                        break;

                    case 2:
                        if ((false == finalState) && (highPinsInputData.bPin3LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin3LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin3LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin3LowHighState = true;
                        }                                                
                        break;

                    case 3:
                        if ((false == finalState) && (highPinsInputData.bPin4LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin4LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin4LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin4LowHighState = true;
                        }                       
                        break;

                    // Index 4 maps to bPin5, the first pin past the four that the low-speed high
                    // bank has.
                    case 4:
                        if ((false == finalState) && (highPinsInputData.bPin5LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin5LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin5LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin5LowHighState = true;
                        }                       
                        break;

                    // Index 5 maps to bPin6.
                    case 5:
                        if ((false == finalState) && (highPinsInputData.bPin6LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin6LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin6LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin6LowHighState = true;
                        }                         
                        break;

                    // Index 6 maps to bPin7.
                    case 6:
                        if ((false == finalState) && (highPinsInputData.bPin7LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin7LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin7LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin7LowHighState = true;
                        }
                        break;

                    // Index 7 maps to bPin8, the last high-bank pin.
                    case 7:
                        if ((false == finalState) && (highPinsInputData.bPin8LowHighState == false) ||
                            (true == finalState) && (highPinsInputData.bPin8LowHighState == true))
                        {
                            // No change needed
                            return;
                        }
                        if (false == finalState)
                        {
                            highInputOutputPinsData.bPin8LowHighState = false;
                        }
                        else
                        {
                            highInputOutputPinsData.bPin8LowHighState = true;
                        }
                        break;
                }

                // Reached only when the high-bank pin had to change; the low bank is written back
                // unchanged.
                SetHiSpeedDeviceGPIOs(lowInputOutputPinsData, highInputOutputPinsData);                    
            }
        }

        /// <summary>
        /// Reads both banks of a high-speed device into the out parameters: a four-pin low bank and
        /// an eight-pin high bank. The two supported types differ only in the fourth argument
        /// passed to JtagWrapper, true for FT2232H and false for FT4232H; the second argument is
        /// true for both.
        /// </summary>
        public void GetHiSpeedDeviceGPIOs(
            out FTC_LOW_HIGH_PINS lowPinsInputData,
            out FTH_LOW_HIGH_PINS highPinsInputData)
        {
            // The device type chosen at construction decides the branch on every call.
            switch (FtdiDeviceInfo.DeviceType)
            {
                case FTDI_DEVICE_TYPE.FT2232H_DEVICE_TYPE:
                    JtagWrapper.JTAG_GetHiSpeedDeviceGPIOs(
                        FtdiDeviceInfo.FtHandle,
                        true,
                        out lowPinsInputData,
                        true,
                        out highPinsInputData);
                    break;
                // Same call as the FT2232H branch except that the fourth argument is false.
                case FTDI_DEVICE_TYPE.FT4232H_DEVICE_TYPE:
                    JtagWrapper.JTAG_GetHiSpeedDeviceGPIOs(
                        FtdiDeviceInfo.FtHandle,
                        true,
                        out lowPinsInputData,
                        false,
                        out highPinsInputData);
                    break;
                // LOW_SPEED_DEVICE and unlisted types throw, so the out parameters come back
                // assigned only on the two supported paths.
                case FTDI_DEVICE_TYPE.LOW_SPEED_DEVICE:
                    throw new Exception("Use 'GetLowSpeedDeviceGPIOs' function to control low speed device");                       
                default:
                    throw new Exception("Unsuported FTDI device!");
            }
        }

        /// <summary>
        /// Writes both banks of a high-speed device, with the same per-type arguments as
        /// GetHiSpeedDeviceGPIOs. The structs arrive by value and are passed by ref to JtagWrapper,
        /// so any change made there reaches only these local copies and not the caller's variables.
        /// </summary>
        public void SetHiSpeedDeviceGPIOs(FTC_INPUT_OUTPUT_PINS lowInputOutputPinsData, FTH_INPUT_OUTPUT_PINS highInputOutputPinsData)
        {
            // Exceptions from the type checks below and from the JtagWrapper call reach the caller
            // through this catch.
            try
            {
                switch (FtdiDeviceInfo.DeviceType)
                {
                    case FTDI_DEVICE_TYPE.FT2232H_DEVICE_TYPE:
                        JtagWrapper.JTAG_SetHiSpeedDeviceGPIOs(
                            FtdiDeviceInfo.FtHandle,
                            true,
                            ref lowInputOutputPinsData,
                            true,
                            ref highInputOutputPinsData);
                        break;
                    // As in the read path, FT4232H differs from FT2232H only in the fourth
                    // argument being false.
                    case FTDI_DEVICE_TYPE.FT4232H_DEVICE_TYPE:
                        JtagWrapper.JTAG_SetHiSpeedDeviceGPIOs(
                            FtdiDeviceInfo.FtHandle,
                            true,
                            ref lowInputOutputPinsData,
                            false,
                            ref highInputOutputPinsData);
                        break;
                    // Low-speed devices must use SetLowSpeedDeviceGPIOs, whose high bank uses the
                    // four-pin FTC structure rather than the eight-pin FTH one.
                    case FTDI_DEVICE_TYPE.LOW_SPEED_DEVICE:
                        throw new Exception("Use 'SetLowSpeedDeviceGPIOs' function to control low speed device");
                    default:
                        throw new Exception("Unsuported FTDI device!");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes both four-pin banks of a low-speed device through JTAG_SetGPIOs, passing true for
        /// both flag arguments. The FT2232H and FT4232H types, and any unlisted type, throw before
        /// any device call.
        /// </summary>
        public void SetLowSpeedDeviceGPIOs(FTC_INPUT_OUTPUT_PINS lowInputOutputPinsData, FTC_INPUT_OUTPUT_PINS highInputOutputPinsData)
        {
            try
            {
                // Dispatches on the same stored DeviceType as the read methods, so a read and a
                // write on one instance always take the same speed family.
                switch (FtdiDeviceInfo.DeviceType)
                {
                    case FTDI_DEVICE_TYPE.FT2232H_DEVICE_TYPE:
                        throw new Exception("Use 'SetHiSpeedDeviceGPIOs' function to control high speed device");

                    case FTDI_DEVICE_TYPE.FT4232H_DEVICE_TYPE:
                        throw new Exception("Use 'SetHiSpeedDeviceGPIOs' function to control high speed device");

                    // Only this branch reaches the device; both bank structures are passed by ref
                    // as local copies.
                    case FTDI_DEVICE_TYPE.LOW_SPEED_DEVICE:
                        JtagWrapper.JTAG_SetGPIOs(
                            FtdiDeviceInfo.FtHandle,
                            true,
                            ref lowInputOutputPinsData,
                            true,
                            ref highInputOutputPinsData);
                        break;
                    default:
                        throw new Exception("Unsuported FTDI device!");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads both four-pin banks of a low-speed device through JTAG_GetGPIOs into the out
        /// parameters. The high-speed types and unlisted types throw instead, which stops
        /// ReadModifyWriteLoSpeedDeviceGPIObit on a high-speed device before any write.
        /// </summary>
        public void GetLowSpeedDeviceGPIOs(
            out FTC_LOW_HIGH_PINS lowPinsInputData,
            out FTC_LOW_HIGH_PINS highPinsInputData)
        {
            switch (FtdiDeviceInfo.DeviceType)
            {
                // Both high-speed types throw here; their pins are read through
                // GetHiSpeedDeviceGPIOs.
                case FTDI_DEVICE_TYPE.FT2232H_DEVICE_TYPE:
                    throw new Exception("Use 'SetHiSpeedDeviceGPIOs' function to control high speed device");
                    
                case FTDI_DEVICE_TYPE.FT4232H_DEVICE_TYPE:
                    throw new Exception("Use 'SetHiSpeedDeviceGPIOs' function to control high speed device");
                     
                // Passes true for both flag arguments, matching the arguments of
                // SetLowSpeedDeviceGPIOs.
                case FTDI_DEVICE_TYPE.LOW_SPEED_DEVICE:
                    JtagWrapper.JTAG_GetGPIOs(
                        FtdiDeviceInfo.FtHandle,
                        true,
                        out lowPinsInputData,
                        true,
                        out highPinsInputData);
                    break;                
                // Any device type outside the three listed throws, leaving the out parameters
                // unassigned for the caller.
                default:
                    throw new Exception("Unsuported FTDI device!");
            }
        }


    }
}
