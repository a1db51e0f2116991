/*
 * Carries a question out to whatever handles the "TextQuestion", "MultipleChoiceQuestion" or
 * "YesNoQuestion" notifications, and carries the answer back. The static Ask methods build a pair
 * and post it as that notification's payload. The handler later calls the matching Answer method,
 * which stores the answer and posts the caller's notificationWhenDone name with the pair as both
 * sender and payload. The listener then reads the result through the Get methods, and the data
 * object rides along unchanged for its use.
 */
using core.talleVia;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.application;

namespace core.talleVia.util
{
    internal class otQuestionAnswerPair : otObject
    {
        /// <summary>
        /// These type codes are private, so code outside the class that reads GetQuestionType has
        /// to compare against the raw values 1, 2 and 3.
        /// </summary>
        private static int YesNoQuestionAnswer = 1;
        private static int MultipleChoiceQuestionAnswer = 2;
        private static int TextQuestionAnswer = 3;

        protected otMutableString mTitle;
        protected otMutableString mQuestion;
        protected int mQuestionType;

        protected otMutableString mNotificationWhenDone;

        protected otObject mData;

        protected otArray<otMutableString> mMultipleChoiceOptions;
        protected otMutableString mTextAnswer;
        protected bool mYesNoAnswer;
        /// <summary>
        /// Stays 0 until AnswerMultipleChoiceQuestion runs, just as mYesNoAnswer stays false and
        /// mTextAnswer null until their own answer methods run.
        /// </summary>
        protected int mMultipleChoiceAnswer;

        protected int mCancelIndex;

        public static void AskTextQuestion(string optionalTitle, string question, string notificationWhenDone, otObject data)
        {
            otQuestionAnswerPair pair = new otQuestionAnswerPair(TextQuestionAnswer, optionalTitle, question, null, notificationWhenDone, data);
            otNotificationCenter.Instance().PostNotificationDelayed(null, "TextQuestion", pair);
            pair = null;
        }

        public static void AskMulipleChoiceQuestion(string optionalTitle, string question, otArray<otMutableString> choices, int cancelIndex, string notificationWhenDone, otObject data)
        {
            otQuestionAnswerPair pair = new otQuestionAnswerPair(MultipleChoiceQuestionAnswer, optionalTitle, question, choices, notificationWhenDone, data);

            // Overrides the constructor's default of the last choice, so the caller decides which
            // index counts as cancel.
            pair.SetCancelIndex(cancelIndex);
            otNotificationCenter.Instance().PostNotificationDelayed(null, "MultipleChoiceQuestion", pair);
            pair = null;
        }

        public static void AskYesNoQuestion(string optionalTitle, string question, string notificationWhenDone, otObject data)
        {
            otQuestionAnswerPair pair = new otQuestionAnswerPair(YesNoQuestionAnswer, optionalTitle, question, null, notificationWhenDone, data);

            otNotificationCenter.Instance().PostNotificationDelayed(null, "YesNoQuestion", pair);
            pair = null;
        }

        public otQuestionAnswerPair(int questionType, string optionalTitle, string question, otArray<otMutableString> choices, string notificationWhenDone, otObject data)
        {
            mQuestionType = questionType;

            mTitle = otMutableString.CreateMutableString(optionalTitle);
            mQuestion = otMutableString.CreateMutableString(question);
            mMultipleChoiceOptions = choices;
            mNotificationWhenDone = otMutableString.CreateMutableString(notificationWhenDone);
            mData = data;

            // The default cancel index is the last choice, so three choices give 2; with no
            // choices, -1 matches no valid index.
            if (mMultipleChoiceOptions != null)
            {
                mCancelIndex = mMultipleChoiceOptions.Length() - 1;
            }
            else
            {
                mCancelIndex = -1;
            }
        }

        public virtual otMutableString GetTitle()
        {
            return mTitle;
        }

        public virtual otMutableString GetQuestion()
        {
            return mQuestion;
        }

        public virtual int GetQuestionType()
        {
            return mQuestionType;
        }

        public virtual otArray<otMutableString> GetChoices()
        {
            return mMultipleChoiceOptions;
        }

        public virtual otObject GetData()
        {
            return mData;
        }

        public virtual void SetCancelIndex(int cancelIndex)
        {
            mCancelIndex = cancelIndex;
        }

        public virtual int GetCancelIndex()
        {
            return mCancelIndex;
        }

        public virtual void AnswerYesNoQuestion(bool answerBool)
        {
            mYesNoAnswer = answerBool;
            // Yes/no and text answers post on every call; only multiple choice has a cancel path.
            otNotificationCenter.Instance().PostNotificationDelayed(this, mNotificationWhenDone.ToPlatformString(), this);
        }

        public virtual void AnswerMultipleChoiceQuestion(int answerIndex)
        {
            mMultipleChoiceAnswer = answerIndex;

            // Choosing the cancel index still records the answer but posts nothing, so the
            // listener never hears about a cancelled question.
            if (mMultipleChoiceAnswer != mCancelIndex)
            {
                otNotificationCenter.Instance().PostNotificationDelayed(this, mNotificationWhenDone.ToPlatformString(), this);
            }
        }

        public virtual void AnswerTextQuestion(otMutableString answerString)
        {
            mTextAnswer = answerString;
            otNotificationCenter.Instance().PostNotificationDelayed(this, mNotificationWhenDone.ToPlatformString(), this);
        }

        public virtual bool GetYesNoAnswer()
        {
            return mYesNoAnswer;
        }

        public virtual int GetMultipleChoiceAnswerIndex()
        {
            return mMultipleChoiceAnswer;
        }

        public virtual otMutableString GetTextAnswer()
        {
            return mTextAnswer;
        }
    }
}
