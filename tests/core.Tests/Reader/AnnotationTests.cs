/*
 * Tests the annotations data set through the IoC-registered IAnnotationManager: highlighters and
 * their brush type, category trees with cascading deletes, and tag searches. VerseAnnotationTests
 * adds notes and highlights at verse locations. They must still be found after the singleton
 * otAnnotationManager is finalized, recreated and injected into IoC again.
 */
using System.Linq;
using System.Threading.Tasks;
using core.sybeTor.annotations;
using Xunit;

namespace core.Tests.Reader
{
    /// <summary>
    /// Highlighters, categories and tags of the annotations data set, through the annotation
    /// manager as the My Stuff views use it.
    /// </summary>
    [Collection("core")]
    public class AnnotationTests
    {
        [Fact]
        public async Task HighlighterIsCreatedListedStyledAndDeleted()
        {
            IAnnotationManager manager = IoC.Get<IAnnotationManager>();
            IAnnotationHighlighter highlighter = await manager.CreateHighlighterAsync("Sky");
            Assert.Contains(await manager.GetHighlightersAsync(), h => h.GetObjectId() == highlighter.GetObjectId());

            highlighter.BrushType = BrushType.Underline;
            // The thickness that the new brush type sets saves in the background, and the brush
            // type's own save may find nothing left to write; it is read again until it lands.
            IAnnotationHighlighter again;
            // The loop reads the highlighter at most 51 times with 50 pauses of 100 ms, about five
            // seconds in all; again always holds the last read, so the asserts below see the final
            // state even if the loop gave up.
            for (int tries = 0; (again = await manager.GetHighlighterWithIdAsync(highlighter.GetObjectId())).BrushType != BrushType.Underline && tries < 50; tries++)
            {
                await Task.Delay(100);
            }
            Assert.Equal("Sky", again.Name);
            Assert.Equal(BrushType.Underline, again.BrushType);

            // After removal the highlighter must no longer be listed by id.
            Assert.True(await manager.RemoveHighlighterAsync(highlighter));
            Assert.DoesNotContain(await manager.GetHighlightersAsync(), h => h.GetObjectId() == highlighter.GetObjectId());
        }

        [Fact]
        public async Task CategoryTreeIsBuiltAndDeletingAParentDeletesItsChildrenAndAnnotations()
        {
            IAnnotationManager manager = IoC.Get<IAnnotationManager>();
            IAnnotationCategory root = await manager.GetRootCategoryAsync();
            IAnnotationCategory sermons = await manager.CreateCategoryWithNameAsync("Sermons");
            IAnnotationCategory easter = await manager.CreateCategoryWithNameAndParentIdAsync("Easter", sermons.GetObjectId());

            // GetRootCategoryAsync returns the category named Annotations; Easter is created under
            // Sermons by passing Sermons' id as its parent.
            Assert.Equal("Annotations", root.Name);
            Assert.Contains(await sermons.GetSubcategoriesAsync(), c => c.Name == "Easter");
            Assert.Equal(sermons.GetObjectId(), (await easter.GetParentCategoryAsync()).GetObjectId());
            // Sermons directly holds only Easter, so the count is 1.
            Assert.Equal(1, await manager.CountContainedCategoriesAsync(sermons.GetObjectId()));
            IAnnotation note = await manager.CreateNoteAsync("In the Sermons category");
            await note.SetCategoryAsync(sermons.GetObjectId());
            // With the all-types id, the one note filed under Sermons is what gets counted.
            Assert.Equal(1, await manager.CountContainedAnnotationsAsync(sermons.GetObjectId(), otAnnotation.ANNOTATIONS_ALL_TYPE_ID, null));

            // Deleting Sermons must also remove Easter and the note filed under Sermons, so all
            // three lookups return null.
            Assert.True(await manager.DeleteCategoryAsync(sermons));
            Assert.Null(await manager.GetCategoryForIdAsync(sermons.GetObjectId()));
            Assert.Null(await manager.GetCategoryForIdAsync(easter.GetObjectId()));
            Assert.Null(await manager.GetAnnotationForIdAsync(note.GetObjectId()));
        }

        [Fact]
        public async Task TagIsCreatedFoundByItsTextAndDeleted()
        {
            IAnnotationManager manager = IoC.Get<IAnnotationManager>();
            IAnnotationUserTag tag = await manager.CreateNewTagAsync("grace");

            Assert.Contains(await manager.GetTagsAsync(), t => t.Title == "grace");
            // GetTagsMatchingTextAsync finds "grace" from "GRACE" but nothing from "gra", so it
            // matches whole text regardless of case; GetTagsFromTextAsync finds it from the inner
            // fragment "rac".
            Assert.Contains(await manager.GetTagsMatchingTextAsync("GRACE"), t => t.GetObjectId() == tag.GetObjectId());
            Assert.Contains(await manager.GetTagsFromTextAsync("rac"), t => t.GetObjectId() == tag.GetObjectId());
            Assert.Empty(await manager.GetTagsMatchingTextAsync("gra"));

            await manager.DeleteTagAsync(tag);
            Assert.DoesNotContain(await manager.GetTagsAsync(), t => t.GetObjectId() == tag.GetObjectId());
        }
    }
}

namespace core.Tests.Reader
{
    using core.sybeTor.location;

    /// <summary>
    /// Notes, highlights and bookmarks at verses, kept in the annotations data set.
    /// </summary>
    [Collection("core")]
    public class VerseAnnotationTests
    {
        /// <summary>
        /// Reads through the otAnnotationManager singleton rather than IoC, so after the restart it
        /// queries the newly created instance.
        /// </summary>
        private static int CountAt(long type, int book, int chapter, int verse)
        {
            return otAnnotationManager.Instance().GetAnnotationsForBCVLocation(type, new otVerseLocation(book, chapter, verse)).Length();
        }

        [Fact]
        public async Task NoteAndHighlightAtAVerseAreEditedAndFoundAgainAfterRestart()
        {
            IAnnotationManager manager = IoC.Get<IAnnotationManager>();
            IVerseLocation verse = VerseLocation.Create(19, 23, 1);
            // Start and end are the same verse, making a one-verse note.
            IAnnotation note = await manager.AddBCVNoteAsync(verse, verse);
            note.Content = "The Lord is my shepherd";
            note.IconString = "Annotation_Inline_Heart_Note_Icon.png";
            await note.SaveAsync();
            IAnnotationHighlighter yellow = (await manager.GetHighlightersAsync()).First();
            IAnnotationHighlighter other = await manager.CreateHighlighterAsync("Other");
            IAnnotation highlight = await manager.AddBCVHighlightAsync(verse, verse, "Psalm 23:1", yellow, null);
            // The highlight is created with the first highlighter and then moved to "Other", so
            // the check after the restart shows the change was saved.
            await highlight.SetHighlighterAsync(other);

            // A restart: the manager closes its data set and a new one opens it again.
            otAnnotationManager.FinalizeInstance();
            IoC.Container.Inject(typeof(IAnnotationManager), otAnnotationManager.Instance());
            IoC.Container.Inject(typeof(otAnnotationManager), otAnnotationManager.Instance());
            manager = IoC.Get<IAnnotationManager>();

            Assert.Equal(1, CountAt(otAnnotation.ANNOTATIONS_NOTE_TYPE_ID, 19, 23, 1));
            Assert.Equal(1, CountAt(otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID, 19, 23, 1));
            // CountAt calls Length on the result, so a verse with nothing at it must still give an
            // array of length 0.
            Assert.Equal(0, CountAt(otAnnotation.ANNOTATIONS_ALL_TYPE_ID, 19, 150, 6));
            IAnnotation noteAgain = await manager.GetAnnotationForIdAsync(note.GetObjectId());
            Assert.Equal("The Lord is my shepherd", noteAgain.Content);
            Assert.Equal("Annotation_Inline_Heart_Note_Icon.png", noteAgain.IconString);
            Assert.Equal(other.GetObjectId(), (await (await manager.GetAnnotationForIdAsync(highlight.GetObjectId())).GetHighlighterAsync()).GetObjectId());
        }
    }
}
