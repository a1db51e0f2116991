using core.talleVia.@file;


namespace core.deprecated.dortaRia.common.gui.widgets {
    internal class otShortcutMapping : core.talleVia.prideDexs.otObject {

        public static bool RestoreSettings(otByteParser byteParser) {

            int quantity = 0;
            int count = 0;
            // Each record starts with a 16-bit type followed by a 16-bit size.
            int type = byteParser.NextInt16_FromArm();
            int size = byteParser.NextInt16_FromArm();
            int n = 100;
            bool write = true;
            bool endOfSettings = false;

            // At most 100 records are walked; if the end marker has not appeared by then, the
            // method returns false.
            while (write && n-- > 0) {

                switch (type) {

                    case 1001: {        // command count
                        quantity = byteParser.NextInt16_FromArm();
                        break;
                    }
                    case 1002: {        // command

                        if (size == 6) {

                            count++;

                            // Only entries up to the announced command count are read.
                            if (count <= quantity) {

                                byteParser.NextInt32_FromArm();     // reference
                                byteParser.NextByteAsInt();         // mode flags
                                byteParser.NextByteAsInt();         // menu id

                            }
                        }
                        break;
                    }
                    case 33867: {       // end of settings container
                        endOfSettings = true;
                        write = false;
                        break;
                    }
                    default: {
                        // Unknown records are skipped by their stated size so the next header
                        // lines up.
                        byteParser.SkipByte(size);
                        break;
                    }
                }

                // After the end marker no further header is read, so the stream is left just past
                // the marker's header.
                if (write) {
                    type = byteParser.NextInt16_FromArm();
                    size = byteParser.NextInt16_FromArm();
                }
            }

            return endOfSettings;

        }
    }
}
