/*
 * Autofac module that sets process-wide ImageMagick limits and registers thumbnail services as
 * singletons. The base Load registers the generator and the image factory; the nested V3, V4 and
 * Migration modules each call it first and then add their own set. V3 wires the blob cache, the
 * downloader and the migration pipeline plus its retriever, while V4 and Migration register the
 * same storage, fetcher and V4 retriever.
 */
using Autofac;
using ImageMagick;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

public class ThumbnailsModule : Module
{
    private const int MAX_SOURCE_IMAGE_DIMENSION = 10000;

    protected override void Load(ContainerBuilder builder)
    {
        // ResourceLimits is static, so these limits apply to every ImageMagick use in the process;
        // images wider or taller than 10000 pixels are refused.
        ResourceLimits.Width = MAX_SOURCE_IMAGE_DIMENSION;
        ResourceLimits.Height = MAX_SOURCE_IMAGE_DIMENSION;

        // 100L * 1024 * 1024 = 104,857,600 bytes; the L suffix keeps the product a long.
        ResourceLimits.Memory = 100L * 1024 * 1024;

        builder.RegisterType<ThumbnailGenerator>().As<IThumbnailGenerator>().SingleInstance();
        builder.RegisterType<MagickImageFactory>().As<IMagickImageFactory>().SingleInstance();
    }

    public class V3 : ThumbnailsModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<ThumbnailBlobCache>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThumbnailBlobDownloader>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThumbnailMigrationService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThumbnailMigrationUploader>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThumbnailUploadPreparer>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<LockerThumbnailsMigrator>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // AutoActivate makes the container create this instance when the container is built,
            // even though nothing resolves it.
            builder.RegisterType<ThumbnailMigrationStarter>()
                .AsSelf()
                .SingleInstance()
                .AutoActivate();

            builder.RegisterType<ThumbnailDownloadService>()
                .As<IThumbnailDownloadService>()
                .SingleInstance();

            builder.RegisterType<ThumbnailRetriever>()
                .As<IThumbnailRetriever>()
                .SingleInstance();
        }
    }

    public class V4 : ThumbnailsModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // One storage instance is shared by the fetcher and the retriever, so both see the
            // same reservations and cache.
            builder.RegisterType<ThumbnailStorage>().As<IThumbnailStorage>().SingleInstance();
            builder.RegisterType<ThumbnailFetcher>().As<IThumbnailFetcher>().SingleInstance();

            builder.RegisterType<ThumbnailRetrieverV4>().As<IThumbnailRetriever>().SingleInstance();
        }
    }

    public class Migration : ThumbnailsModule
    {
        /// <summary>
        /// Version of thumbnails design for migration.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<ThumbnailStorage>().As<IThumbnailStorage>().SingleInstance();
            builder.RegisterType<ThumbnailFetcher>().As<IThumbnailFetcher>().SingleInstance();

            builder.RegisterType<ThumbnailRetrieverV4>().As<IThumbnailRetriever>().SingleInstance();
        }
    }
}
